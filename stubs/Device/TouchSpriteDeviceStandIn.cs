// Stand-in for a phone running the TouchSprite engine, which cannot be had here. It speaks the HTTP
// routes that ElfControlSocket uses (deviceid, status, upload, getFileList, getFile, rmFile,
// setLuaPath, runLua, stopLua) on 127.0.0.1, keeps uploaded files in memory, and "runs" a script by
// marking it running until stopLua; it executes no Lua.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Device
{
    public class TouchSpriteDeviceStandIn : DeviceStandIn
    {
        public TouchSpriteDeviceStandIn(int port, string deviceId) : base(port, deviceId)
        {
        }

        public string LuaPath { get; private set; }

        protected override string Answer(HttpListenerRequest request)
        {
            var headers = request.Headers;
            var folder = (headers["root"] + "/" + WebUtility.UrlDecode(headers["path"] ?? "/").Trim('/')).TrimEnd('/') + "/";
            switch (request.Url.AbsolutePath)
            {
                case "/deviceid":
                    return DeviceId;
                case "/status":
                    return RunningScript == null ? "f00" : "f01";
                case "/upload":
                    var data = new MemoryStream();
                    request.InputStream.CopyTo(data);
                    Files[folder + WebUtility.UrlDecode(headers["filename"])] = data.ToArray();
                    return "ok";
                case "/getFileList":
                    return JsonConvert.SerializeObject(new
                    {
                        ret = true, Root = headers["root"], Path = headers["path"],
                        Dirs = Files.Keys.Where(x => x.StartsWith(folder) && x.Substring(folder.Length).Contains('/'))
                            .Select(x => x.Substring(folder.Length).Split('/')[0]).Distinct().ToList(),
                        Files = Files.Keys.Where(x => x.StartsWith(folder) && !x.Substring(folder.Length).Contains('/'))
                            .Select(x => x.Substring(folder.Length)).ToList()
                    });
                case "/getFile":
                    return Files.TryGetValue(folder + WebUtility.UrlDecode(headers["file"]), out var bytes)
                        ? Encoding.UTF8.GetString(bytes) : null;
                case "/rmFile":
                    return Files.TryRemove(folder + WebUtility.UrlDecode(headers["file"]), out _) ? "ok" : "fail";
                case "/setLuaPath":
                    LuaPath = (string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["path"];
                    return "ok";
                case "/runLua":
                    RunningScript = LuaPath;
                    return "ok";
                case "/stopLua":
                    RunningScript = null;
                    return "ok";
                default:
                    return null;
            }
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 50005;
            using (new TouchSpriteDeviceStandIn(port, "standin-device"))
            {
                Console.WriteLine("TouchSprite device stand-in on 127.0.0.1:" + port + ", Enter to stop");
                Console.ReadLine();
            }
        }
    }
}
