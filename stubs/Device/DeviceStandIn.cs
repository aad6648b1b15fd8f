// Part of the device stand-ins (a phone's script engine cannot be had here): the files a device
// keeps and its running script; each engine's routes are in its own class.
using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace Device
{
    public abstract class DeviceStandIn : HttpStandIn
    {
        protected DeviceStandIn(int port, string deviceId) : base(port)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        /// <summary>Files by their path on the device.</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public string RunningScript { get; protected set; }

        protected abstract string Answer(HttpListenerRequest request);

        protected override byte[] Respond(HttpListenerRequest request)
        {
            return Encoding.UTF8.GetBytes(Answer(request) ?? "");
        }
    }
}
