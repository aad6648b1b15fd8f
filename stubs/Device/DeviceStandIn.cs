// Part of the device stand-ins (a phone's script engine cannot be had here): the HTTP loop on
// 127.0.0.1 and the files a device keeps; each engine's routes are in its own class.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Device
{
    public abstract class DeviceStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected DeviceStandIn(int port, string deviceId)
        {
            DeviceId = deviceId;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = ServeAsync();
        }

        public string DeviceId { get; }

        /// <summary>Files by their path on the device.</summary>
        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public string RunningScript { get; protected set; }

        protected abstract string Answer(HttpListenerRequest request);

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var body = Encoding.UTF8.GetBytes(Answer(context.Request) ?? "");
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
