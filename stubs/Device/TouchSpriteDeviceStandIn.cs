// Stand-in for a phone running the TouchSprite engine, which cannot be had here. It speaks the HTTP
// routes that ElfControlSocket uses (deviceid, devicename, status, upload, getFileList, getFile,
// rmFile, setLuaPath, runLua, stopLua, event, reboot, snapshot, snapshot1) on 127.0.0.1, and takes the
// touches sent on the input websocket when asked to hold its port. It keeps uploaded files in memory,
// "runs" a script by marking it running until stopLua or a reboot, records keys and touches, and
// answers snapshots with a blank image; it executes no Lua.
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
        /// <summary>ElfControlSocket's fixed port for the touch websocket; one stand-in at a time can hold it.</summary>
        public const int InputPort = 51008;

        public TouchSpriteDeviceStandIn(int port, string deviceId, bool input = false)
            : base(deviceId, input ? new[] { port, InputPort } : new[] { port })
        {
        }

        public string LuaPath { get; private set; }

        protected override object Answer(HttpListenerRequest request)
        {
            var headers = request.Headers;
            var folder = (headers["root"] + "/" + WebUtility.UrlDecode(headers["path"] ?? "/").Trim('/')).TrimEnd('/') + "/";
            switch (request.Url.AbsolutePath)
            {
                case "/deviceid":
                case "/devicename":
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
                case "/reboot":
                    RunningScript = null;
                    return "ok";
                case "/event":
                    return "ok";
                case "/snapshot":
                case "/snapshot1":
                    return Snapshot();
                default:
                    return null;
            }
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 50005;
            using (new TouchSpriteDeviceStandIn(port, "standin-device", true))
            {
                Console.WriteLine("TouchSprite device stand-in on 127.0.0.1:" + port + " and " + InputPort + ", Enter to stop");
                Console.ReadLine();
            }
        }
    }
}
