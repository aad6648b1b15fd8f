// Part of the stand-ins for hosts that cannot be had here (devices, the auth and update services):
// one HTTP loop on 127.0.0.1; each host's routes are in its own class.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Device
{
    public abstract class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        protected HttpStandIn(params int[] ports)
        {
            foreach (var port in ports)
            {
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            }
            _listener.Start();
            _ = ServeAsync();
        }

        /// <summary>The body answered to the request, or null for 404.</summary>
        protected abstract byte[] Respond(HttpListenerRequest request);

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

                var body = Respond(context.Request);
                if (body == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
