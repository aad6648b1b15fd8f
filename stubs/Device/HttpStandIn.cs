// Part of the stand-ins for hosts that cannot be had here (devices, the auth and update services):
// one HTTP loop on 127.0.0.1, which also takes websockets; each host's routes are in its own class.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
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

        /// <summary>Takes each text message sent on a websocket opened to the stand-in.</summary>
        protected virtual void Receive(string message)
        {
        }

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

                if (context.Request.IsWebSocketRequest)
                {
                    _ = ReceiveAsync((await context.AcceptWebSocketAsync(null)).WebSocket);
                    continue;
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

        private async Task ReceiveAsync(WebSocket socket)
        {
            var buffer = new byte[4096];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) return;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    Receive(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
