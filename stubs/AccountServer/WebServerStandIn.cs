// Stand-in for the HTTP services on the program's server, which cannot be had: the program version
// check (port 9005, SoftUpdateServer) and the API (port 6868: ElfSourceUpdateServer, ApiServer).
// GET /config/getVersion/{type} answers the version published for that type, or no data.
// GET /api/SearchScript?key={moduleId} answers a published script's info, or nothing, and
// /res/{moduleId}.zip serves that script's files. POST /Base_Manage/Upload/UploadFileByForm keeps the
// uploaded file under /upload/{name}; POST /Api/Feedback records the feedback and accepts it. On port
// 8888, /elf is the tutorial page (UCDocs), a plain page saying the tutorials cannot be had here. It
// serves no program update files, so nothing is ever installed from it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using Device;
using Newtonsoft.Json;

namespace AccountServer
{
    public class WebServerStandIn : HttpStandIn
    {
        private const string VersionPath = "/config/getVersion/";

        private readonly string _scriptUrl;

        private readonly ConcurrentDictionary<string, object> _versions = new ConcurrentDictionary<string, object>();

        private readonly ConcurrentDictionary<string, (object Info, byte[] Zip)> _scripts =
            new ConcurrentDictionary<string, (object Info, byte[] Zip)>();

        /// <summary>Uploaded files by their server path.</summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>"contact: issue (image paths)" for each feedback.</summary>
        public ConcurrentQueue<string> Feedback { get; } = new ConcurrentQueue<string>();

        public WebServerStandIn(int port = 9005, int scriptPort = 6868, int docsPort = 8888) : base(port, scriptPort, docsPort)
        {
            _scriptUrl = $"http://127.0.0.1:{scriptPort}/";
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

        protected override byte[] Respond(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            if (path.StartsWith(VersionPath))
            {
                _versions.TryGetValue(path.Substring(VersionPath.Length), out var version);
                return Json(new { Data = version });
            }
            if (path == "/api/SearchScript")
            {
                return _scripts.TryGetValue(request.QueryString["key"] ?? "", out var script)
                    ? Json(script.Info)
                    : Array.Empty<byte>();
            }
            if (path == "/Base_Manage/Upload/UploadFileByForm")
            {
                var (name, data) = ReadFormFile(request);
                Uploads["/upload/" + name] = data;
                return Json(new { name, status = "done", url = _scriptUrl + "upload/" + name, path = "/upload/" + name });
            }
            if (path == "/Api/Feedback")
            {
                var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                Feedback.Enqueue(form["Contact"] + ": " + form["Issue"] + " (" + form["ImagePaths"] + ")");
                return Json(new { ErrorCode = 0, Success = true, Data = true });
            }
            if (path == "/elf")
            {
                return Encoding.UTF8.GetBytes("<html><body><p>The tutorials are not served on this machine.</p></body></html>");
            }
            if (path.StartsWith("/res/") && path.EndsWith(".zip") &&
                _scripts.TryGetValue(path.Substring(5, path.Length - 9), out var res))
            {
                return res.Zip;
            }
            return null;
        }

        private static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        /// <summary>The one file of a multipart/form-data body: its file name and bytes.</summary>
        private static (string Name, byte[] Data) ReadFormFile(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var bytes = body.ToArray();
            var text = Encoding.Latin1.GetString(bytes);
            var boundary = "\r\n--" + request.ContentType.Split("boundary=")[1].Trim('"');
            var start = text.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            var end = text.IndexOf(boundary, start, StringComparison.Ordinal);
            var name = text.Split("filename=\"")[1].Split('"')[0];
            return (Path.GetFileName(name), bytes[start..end]);
        }
    }
}
