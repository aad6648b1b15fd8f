// Stand-in for the device engine's open API that grants authorisation tokens to denied devices
// (ElfAuthServer); the real licence host cannot be had. On 127.0.0.1 it reads each request and
// always refuses it: it never hands out a token.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Device
{
    public class AuthServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ConcurrentQueue<JObject> Requests { get; } = new ConcurrentQueue<JObject>();

        public AuthServerStandIn(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = ServeAsync();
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

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Requests.Enqueue(JObject.Parse(await reader.ReadToEndAsync()));
                }
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status = 403, auth = (string)null }));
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
