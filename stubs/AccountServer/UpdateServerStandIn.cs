// Stand-in for the update services on the program's server, which cannot be had: the program
// version check (port 9005, SoftUpdateServer) and the script source (port 6868,
// ElfSourceUpdateServer). GET /config/getVersion/{type} answers the version published for that type,
// or no data. GET /api/SearchScript?key={moduleId} answers a published script's info, or nothing,
// and /res/{moduleId}.zip serves that script's files. It serves no program update files, so nothing
// is ever installed from it.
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

        private readonly string _scriptUrl;

        private readonly ConcurrentDictionary<string, object> _versions = new ConcurrentDictionary<string, object>();

        private readonly ConcurrentDictionary<string, (object Info, byte[] Zip)> _scripts =
            new ConcurrentDictionary<string, (object Info, byte[] Zip)>();

        public UpdateServerStandIn(int port = 9005, int scriptPort = 6868)
        {
            _scriptUrl = $"http://127.0.0.1:{scriptPort}/";
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(_scriptUrl);
            _listener.Start();
            _ = ServeAsync();
        }

        public void Publish(int type, string version, string url)
        {
            _versions[type.ToString()] = new { Version = version, Url = url };
        }

        public void PublishScript(string moduleId, string version, byte[] zip)
        {
            var info = new { moduleId, name = moduleId, version, resUrl = _scriptUrl + "res/" + moduleId + ".zip" };
            _scripts[moduleId] = (info, zip);
        }

        private byte[] Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (path.StartsWith(VersionPath))
            {
                _versions.TryGetValue(path.Substring(VersionPath.Length), out var version);
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Data = version }));
            }
            if (path == "/api/SearchScript")
            {
                return _scripts.TryGetValue(request.QueryString["key"] ?? "", out var script)
                    ? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(script.Info))
                    : Array.Empty<byte>();
            }
            if (path.StartsWith("/res/") && path.EndsWith(".zip") &&
                _scripts.TryGetValue(path.Substring(5, path.Length - 9), out var res))
            {
                return res.Zip;
            }
            return null;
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

                var body = Answer(context.Request);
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
