// Stand-in for the EasyClick hub on the PC with one phone attached; the hub and the phone cannot be
// had here. It answers the hub routes that EasyClickControlSocket posts to on 127.0.0.1
// (/openapi/getDeviceInfo, refreshMsg, startScript, stopScript, home, reboot, inputText,
// longClickPoint, swipeToPoint, startAutoEnv and the two screen captures) for its one device, marking
// the started script as running until it is stopped or the phone reboots, recording keys and touches,
// and answering captures with a blank image; it runs no script.
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Device
{
    public class EasyClickDeviceStandIn : DeviceStandIn
    {
        public EasyClickDeviceStandIn(int port, string deviceId) : base(deviceId, port)
        {
        }

        protected override object Answer(HttpListenerRequest request)
        {
            var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            var ids = body["deviceIds"]?.Values<string>().ToArray() ?? new[] { (string)body["deviceId"] };
            if (!ids.Contains(DeviceId)) return JsonConvert.SerializeObject(new { code = 1, msg = "no such device" });
            object data = null;
            switch (request.Url.AbsolutePath)
            {
                case "/openapi/getDeviceInfo":
                    data = new { deviceId = DeviceId, deviceName = DeviceId };
                    break;
                case "/openapi/refreshMsg":
                    var state = new JObject
                    {
                        ["deviceId"] = DeviceId, ["deviceName"] = DeviceId, ["online"] = "1",
                        ["scriptRunning"] = RunningScript == null ? "0" : "1", ["scriptName"] = RunningScript
                    };
                    data = new JObject { [DeviceId] = state };
                    break;
                case "/openapi/startScript":
                    RunningScript = (string)body["iecPath"];
                    break;
                case "/openapi/stopScript":
                case "/openapi/reboot":
                    RunningScript = null;
                    break;
                case "/openapi/home":
                case "/openapi/inputText":
                case "/openapi/longClickPoint":
                case "/openapi/swipeToPoint":
                case "/openapi/startAutoEnv":
                    break;
                case "/openapi/captureFullScreenByteEx":
                case "/openapi/captureFullScreenPng":
                    return Snapshot();
                default:
                    return null;
            }
            return JsonConvert.SerializeObject(new { code = 0, data });
        }
    }
}
