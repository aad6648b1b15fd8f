// Stand-in for a phone running the TouchElf engine, which cannot be had here. It speaks the HTTP
// routes that TouchElfControlSocket uses on 127.0.0.1: the app state, files and folders
// (PUT/GET/DELETE /api/file, a GET of a folder lists it), /api/script/{name}/run, /api/script/stop,
// keys, touches, reboot, respring, the config and the snapshot. It keeps files and folders in memory,
// marks a script running until it is stopped or the device restarts, records what it is asked, and
// answers snapshots with a blank image; it executes no Lua.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Device
{
    public class TouchElfDeviceStandIn : DeviceStandIn
    {
        /// <summary>Folders made on the device, besides those that hold files; a new device has its root and scripts.</summary>
        private readonly ConcurrentDictionary<string, bool> _folders =
            new ConcurrentDictionary<string, bool> { ["/"] = true, ["/scripts"] = true };

        /// <summary>The script last run, which the device keeps selected.</summary>
        private string _select;

        public TouchElfDeviceStandIn(int port, string deviceId) : base(deviceId, port)
        {
        }

        protected override object Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var file = "/" + string.Join("/", (request.QueryString["path"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries));
            if (path == "/api/file" && request.HttpMethod == "PUT" && request.Url.Query.EndsWith("&directory"))
            {
                _folders[file] = true;
                return "ok";
            }
            if (path == "/api/file" && request.HttpMethod == "PUT")
            {
                var data = new MemoryStream();
                request.InputStream.CopyTo(data);
                Files[file] = data.ToArray();
                return "ok";
            }
            if (path == "/api/file" && request.HttpMethod == "DELETE")
                return Files.TryRemove(file, out _) || _folders.TryRemove(file, out _) ? "ok" : "fail";
            if (path == "/api/file")
                return Files.TryGetValue(file, out var bytes) ? Encoding.UTF8.GetString(bytes) : List(file);
            if (path == "/api/app/state")
            {
                return JsonConvert.SerializeObject(new
                {
                    app = new { version = "7.0.1" },
                    script = new { select = _select, running = RunningScript != null },
                    system = new { name = DeviceId, sn = DeviceId, battery = 100 }
                });
            }
            if (path == "/api/script/stop" || path == "/api/system/reboot" || path == "/api/system/respring")
            {
                RunningScript = null;
                return "ok";
            }
            if (path.StartsWith("/api/script/") && path.EndsWith("/run"))
            {
                RunningScript = _select = WebUtility.UrlDecode(path.Substring(12, path.Length - 16));
                return "ok";
            }
            if (path.StartsWith("/api/key/") || path.StartsWith("/api/touch/") || path == "/api/config")
                return "ok";
            if (path == "/api/screen/snapshot")
                return Snapshot();
            return null;
        }

        /// <summary>A folder's entries as the engine lists them, or null where there is no such folder.</summary>
        private string List(string folder)
        {
            var prefix = folder.TrimEnd('/') + "/";
            var below = Files.Keys.Concat(_folders.Keys).Where(x => x.StartsWith(prefix) && x != prefix)
                .Select(x => x.Substring(prefix.Length)).ToList();
            if (below.Count == 0 && !_folders.ContainsKey(folder)) return null;
            return JsonConvert.SerializeObject(below.Select(x => x.Split('/')[0]).Distinct()
                .Select(x => new { type = Files.ContainsKey(prefix + x) ? "file" : "dir", name = x }));
        }
    }
}
