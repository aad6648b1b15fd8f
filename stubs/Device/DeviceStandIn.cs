// Part of the device stand-ins (a phone's script engine cannot be had here): the files a device
// keeps, its running script, what it was asked and its blank screen; each engine's routes are in
// its own class.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using BigGustave;

namespace Device
{
    public abstract class DeviceStandIn : HttpStandIn
    {
        protected DeviceStandIn(string deviceId, params int[] ports) : base(ports)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        /// <summary>Files by their path on the device.</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public string RunningScript { get; protected set; }

        /// <summary>Each request ("method path?query") and websocket message, in the order asked.</summary>
        public ConcurrentQueue<string> Asked { get; } = new ConcurrentQueue<string>();

        /// <summary>The text or the bytes answered, or null.</summary>
        protected abstract object Answer(HttpListenerRequest request);

        /// <summary>A snapshot of the screen, which shows nothing here: a blank PNG of the device's size.</summary>
        protected static byte[] Snapshot()
        {
            return PngBuilder.Create(750, 1334, false).Save();
        }

        protected override byte[] Respond(HttpListenerRequest request)
        {
            Asked.Enqueue(request.HttpMethod + " " + request.Url.PathAndQuery);
            var answer = Answer(request);
            return answer as byte[] ?? Encoding.UTF8.GetBytes((string)answer ?? "");
        }

        protected override void Receive(string message)
        {
            Asked.Enqueue(message);
        }
    }
}
