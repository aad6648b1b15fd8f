// Stand-in for the update service on the program's server (port 9005), which SoftUpdateServer asks
// for the newest program version; the real one cannot be had. It answers GET /config/getVersion/{type}
// with the version published to it for that type, or with no data. It serves no update files, so
// nothing is ever installed from it.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AccountServer
{
    public class UpdateServerStandIn : IDisposable
    {
        private const string VersionPath = "/config/getVersion/";

        private readonly HttpListener _listener = new HttpListener();

        private readonly ConcurrentDictionary<string, object> _versions = new ConcurrentDictionary<string, object>();

        public UpdateServerStandIn(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = ServeAsync();
        }

        public void Publish(int type, string version, string url)
        {
            _versions[type.ToString()] = new { Version = version, Url = url };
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

                var path = context.Request.Url.AbsolutePath;
                if (path.StartsWith(VersionPath))
                {
                    _versions.TryGetValue(path.Substring(VersionPath.Length), out var version);
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Data = version }));
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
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
