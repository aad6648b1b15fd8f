using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Device;
using ElfControl.Entitys;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class HttpControlTests
    {
        [Fact]
        public async Task ControlPortRunsAndStopsAScriptOnTheNamedDevice()
        {
            var devicePort = DeviceTests.FreePort();
            using var device = new TouchSpriteDeviceStandIn(devicePort, "dev-http");
            RuntimeData.SoftType = SoftType.TouchSprite;
            RuntimeData.ElfInfos = new ObservableCollection<ElfInfo>
            {
                new ElfInfo { SoftType = SoftType.TouchSprite, DeviceId = "dev-http", Ip = "127.0.0.1", Port = devicePort }
            };
            var port = DeviceTests.FreePort();
            ElfControl.Extensions.Extensions.GetUserConfig().HttpPort = port;
            HttpListenerServer.Start();
            using var http = new HttpClient();
            var api = $"http://127.0.0.1:{port}/api/";

            Assert.Contains("\"id\":\"dev-http\"", await http.GetStringAsync(api + "devices"));
            Assert.Contains("502", await http.GetStringAsync(api + "stopLua?id=none"));
            var run = await http.PostAsync(api + "runLua?id=dev-http", new StringContent("toast(1)"));
            Assert.Contains("\"data\":true", await run.Content.ReadAsStringAsync());
            Assert.NotNull(device.RunningScript);
            await http.GetStringAsync(api + "stopLua?id=dev-http");
            Assert.Null(device.RunningScript);
        }
    }
}
