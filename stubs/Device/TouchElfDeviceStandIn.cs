// Stand-in for a phone running the TouchElf engine, which cannot be had here. It speaks the HTTP
// routes that TouchElfControlSocket uses for files and scripts (PUT/GET/DELETE /api/file,
// /api/script/{name}/run, /api/script/stop) on 127.0.0.1; it executes no Lua.
using System.IO;
using System.Net;
using System.Text;

namespace Device
{
    public class TouchElfDeviceStandIn : DeviceStandIn
    {
        public TouchElfDeviceStandIn(int port, string deviceId) : base(port, deviceId)
        {
        }

        protected override string Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var file = request.QueryString["path"];
            if (path == "/api/file" && request.HttpMethod == "PUT")
            {
                var data = new MemoryStream();
                request.InputStream.CopyTo(data);
                Files[file] = data.ToArray();
                return "ok";
            }
            if (path == "/api/file" && request.HttpMethod == "DELETE")
                return Files.TryRemove(file, out _) ? "ok" : "fail";
            if (path == "/api/file")
                return Files.TryGetValue(file, out var bytes) ? Encoding.UTF8.GetString(bytes) : null;
            if (path == "/api/script/stop")
            {
                RunningScript = null;
                return "ok";
            }
            if (path.StartsWith("/api/script/") && path.EndsWith("/run"))
            {
                RunningScript = WebUtility.UrlDecode(path.Substring(12, path.Length - 16));
                return "ok";
            }
            return null;
        }
    }
}
