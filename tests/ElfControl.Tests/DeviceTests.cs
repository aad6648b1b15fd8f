using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Device;
using ElfControl.Entitys;
using ElfControl.Servers.EasyClick;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElfControl.Tests
{
    public class DeviceTests
    {
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task TempScriptRunsOnATouchSpriteDeviceAndStops()
        {
            var port = FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-1");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port };

            Assert.Equal("dev-1", await elfInfo.Control.GetDeviceId());
            Assert.True(await elfInfo.Control.RunLuaContentAsync("toast(\"hi\")"));
            Assert.Equal("toast(\"hi\")", Encoding.UTF8.GetString(device.Files["lua/temp.lua"]));
            Assert.Equal("/var/mobile/Media/TouchSprite/lua/temp.lua", device.RunningScript);

            await elfInfo.Control.StopLuaAsync();
            Assert.Null(device.RunningScript);
        }

        [Fact]
        public async Task TempScriptRunsOnATouchElfDeviceAndStops()
        {
            var port = FreePort();
            using var device = new TouchElfDeviceStandIn(port, "elf-1");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = port };

            Assert.True(await elfInfo.Control.RunLuaContentAsync("print(1)"));
            Assert.Contains("print(1)", Encoding.UTF8.GetString(device.Files["/scripts/temp.lua"]));
            Assert.Equal("temp.lua", device.RunningScript);

            await elfInfo.Control.StopLuaAsync();
            Assert.Null(device.RunningScript);
        }

        [Fact]
        public async Task AScriptFolderIsUploadedWithItsConfigAndRunsItsMainFile()
        {
            var port = FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-3");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port };
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "main.lua"), "toast(1)");
            File.WriteAllText(Path.Combine(dir, "notes.md"), "not uploaded");

            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object> { ["times"] = 3 }, null);

            Assert.Equal("toast(1)", Encoding.UTF8.GetString(device.Files["lua/main.lua"]));
            Assert.Contains("\"times\":3", Encoding.UTF8.GetString(device.Files.Single(x => x.Key.EndsWith(".config")).Value));
            Assert.DoesNotContain(device.Files.Keys, x => x.EndsWith("notes.md"));
            Assert.Equal("/var/mobile/Media/TouchSprite/lua/main.lua", device.RunningScript);
        }

        [Fact]
        public void ALineLayoutControlKeepsAnUnquotedLastArgument()
        {
            var config = new Dictionary<string, object>();

            ElfConfigServer.DiffDefaultConfig("UINew(1,\"设置\",\"\",\"\")\nUIRadio(1,\"mode\",\"日常,活动\",1)\nUICombo(1,\"server\",\"一区,二区\",1)", config, 0);

            Assert.Equal("1", config["mode"]);
            Assert.Equal("1", config["server"]);
        }

        [Fact]
        public async Task ATouchElfScriptFolderRunTwiceUploadsItsFilesOnceAndKeepsItsMarkersInRes()
        {
            var port = FreePort();
            using var device = new TouchElfDeviceStandIn(port, "elf-2");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = port };
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "main.lua"), "function main() end");

            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object> { ["times"] = 3 }, null);
            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object> { ["times"] = 3 }, null);

            Assert.Equal("main.lua", device.RunningScript);
            Assert.Single(device.Asked, x => x.StartsWith("PUT /api/file?path=/scripts/main.lua"));
            var root = await elfInfo.Control.GetFileList("/", "/");
            Assert.Equal(new[] { "res", "scripts" }, root.Dirs.OrderBy(x => x));
            Assert.Empty(root.Files);
            var res = (await elfInfo.Control.GetFileList("/", "/res")).Files;
            Assert.Contains(res, x => x.StartsWith("mainlua"));
            Assert.Contains(res, x => x.StartsWith("zkconfig"));
        }

        [Fact]
        public async Task EncryptingATouchElfScriptDropsItsBlockCommentAndTheNextRunSendsTheRealFile()
        {
            var port = FreePort();
            using var device = new TouchElfDeviceStandIn(port, "elf-4");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = port };
            var dir = Directory.CreateTempSubdirectory().FullName;
            var text = "--[[\nnotes\n]]\nfunction main()\n-- step\nend\n";
            File.WriteAllText(Path.Combine(dir, "main.lua"), text);

            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object>(), null);
            await elfInfo.Control.EncryptScript(dir, dir);
            Assert.Equal("function main()\nend", Encoding.UTF8.GetString(device.Files["/scripts/main.lua"]).ReplaceLineEndings("\n").TrimEnd());

            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object>(), null);
            Assert.Equal(text, Encoding.UTF8.GetString(device.Files["/scripts/main.lua"]));
        }

        [Fact]
        public async Task TextTypedOnATouchElfDeviceIsSentAsALuaString()
        {
            var port = FreePort();
            using var device = new TouchElfDeviceStandIn(port, "elf-5");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = port };

            await elfInfo.Control.SyncSend(new EifInputDto { type = InputType.input, text = "say \"hi\" C:\\tmp\nok" });

            Assert.Contains("inputText(\"say \\\"hi\\\" C:\\\\tmp\\nok\")", Encoding.UTF8.GetString(device.Files["/scripts/temp.lua"]));
        }

        [Fact]
        public async Task UploadsToAGoneTouchElfDeviceReportFailure()
        {
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = FreePort() };

            Assert.False(await elfInfo.Control.UploadFile(new byte[] { 1 }, "a.lua", "", "/scripts"));
            Assert.False(await elfInfo.Control.CreateDirectory("/res"));
            Assert.False(await elfInfo.Control.RunLuaContentAsync("print(1)"));
        }

        [Fact]
        public async Task HomeAndRebootReachEachEngine()
        {
            var spritePort = FreePort();
            using var sprite = new TouchSpriteDeviceStandIn(spritePort, "dev-6");
            var elfPort = FreePort();
            using var elf = new TouchElfDeviceStandIn(elfPort, "elf-3");
            var hubPort = FreePort();
            using var hub = new EasyClickDeviceStandIn(hubPort, "ec-2");
            var controls = new[]
            {
                new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = spritePort }.Control,
                new ElfInfo { SoftType = SoftType.TouchElf, Ip = "127.0.0.1", Port = elfPort }.Control,
                new ElfInfo { SoftType = SoftType.EasyClick, DeviceId = "ec-2", Ip = "127.0.0.1", Port = hubPort }.Control
            };

            foreach (var control in controls)
            {
                await control.Home();
                await control.Reboot();
            }

            Assert.Equal(new[] { "GET /event?type=20&state=0&text=", "GET /reboot?type=1" }, sprite.Asked);
            Assert.Equal(new[] { "POST /api/key/down", "POST /api/key/up", "POST /api/system/reboot" }, elf.Asked);
            Assert.Equal(new[] { "POST /openapi/home", "POST /openapi/reboot" }, hub.Asked);
        }

        [Fact]
        public async Task TheFileManagerUploadsListsReadsAndRemovesAFile()
        {
            var port = FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-4");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port };
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "app.deb");
            File.WriteAllText(file, "package");

            Assert.True(await elfInfo.Control.UploadFile(file, "res", "/pkg", 10000));
            Assert.Equal(new[] { "app.deb" }, (await elfInfo.Control.GetFileList("res", "/pkg")).Files.ToArray());
            Assert.Equal("package", Encoding.UTF8.GetString(await elfInfo.Control.GetFileBytes("res", "/pkg", "app.deb")));

            Assert.True(await elfInfo.Control.RemoveFile("res", "/pkg", "app.deb"));
            Assert.False(await elfInfo.Control.RemoveFile("res", "/pkg", "app.deb"));
            Assert.Empty((await elfInfo.Control.GetFileList("res", "/pkg")).Files);
        }

        [Fact]
        public async Task AnEasyClickScriptFolderStartsItsIecFileOnTheHubAndStops()
        {
            var port = FreePort();
            using var device = new EasyClickDeviceStandIn(port, "ec-1");
            var elfInfo = new ElfInfo { SoftType = SoftType.EasyClick, DeviceId = "ec-1", Ip = "127.0.0.1", Port = port };
            var dir = Directory.CreateTempSubdirectory().FullName;

            Assert.Equal("ec-1", await elfInfo.Control.GetDeviceId());
            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object>(), null);
            Assert.Null(device.RunningScript);

            File.WriteAllText(Path.Combine(dir, "job.iec"), "");
            await elfInfo.Control.RunAsync(dir, new Dictionary<string, object>(), null);
            Assert.Equal(Path.Combine(dir, "job.iec"), device.RunningScript);

            await elfInfo.Control.StopLuaAsync();
            Assert.Null(device.RunningScript);
        }

        [Fact]
        public async Task AConnectCheckedTwiceWithinEightSecondsGivesNoResult()
        {
            foreach (var softType in new[] { SoftType.EasyClick, SoftType.TouchSprite })
            {
                var control = new ElfInfo { SoftType = softType, DeviceId = "ec-3", Ip = "127.0.0.1", Port = FreePort() }.Control;

                _ = control.CheckConnect(() => { });

                Assert.Null(await control.CheckConnect(() => { }));
            }
        }

        [Fact]
        public async Task AnEasyClickMultiTouchSendsEachPointsActionAndPosition()
        {
            var port = FreePort();
            using var hub = new HttpListener();
            hub.Prefixes.Add($"http://127.0.0.1:{port}/");
            hub.Start();
            var body = Task.Run(async () =>
            {
                var context = await hub.GetContextAsync();
                var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                context.Response.Close();
                return text;
            });
            var control = (EasyClickControlSocket)new ElfInfo { SoftType = SoftType.EasyClick, DeviceId = "ec-4", Ip = "127.0.0.1", Port = port }.Control;

            await control.MultiTouch((0, 10, 20));

            var point = JObject.Parse(await body)["finger1"][0];
            Assert.Equal(new[] { 0, 10, 20 }, new[] { (int)point["action"], (int)point["x"], (int)point["y"] });
        }

        [Fact]
        public async Task AnEasyClickPollThatGetsNoAnswerLowersQualityAndKeepsTheStatus()
        {
            var hub = new TcpListener(IPAddress.Loopback, 0);
            hub.Start();
            var elfInfo = new ElfInfo { SoftType = SoftType.EasyClick, DeviceId = "ec-5", Ip = "127.0.0.1", Port = ((IPEndPoint)hub.LocalEndpoint).Port };

            await elfInfo.Control.GetStatus(elfInfo, 200);
            hub.Stop();

            Assert.Equal(0, elfInfo.Control.Quality);
            Assert.NotEqual(LuaStatus.Disconnect, elfInfo.LuaStatus);
        }

        [Fact]
        public async Task AMirrorStreamServerOnItsOwnPortKeepsThePhonesFrames()
        {
            var port = FreePort();
            using var server = new MirrorStreamServer(port);
            using var phone = new ClientWebSocket();
            await phone.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/video"), CancellationToken.None);

            await phone.SendAsync(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0, 0, 0xFF, 0xD8, 0xFF, 0xD9 }, WebSocketMessageType.Binary, true, CancellationToken.None);

            byte[] jpeg = null;
            for (var i = 0; i < 200 && !server.TryGetLatestFrame("127.0.0.1", 5000, out jpeg); i++) await Task.Delay(100);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, jpeg);
            Assert.True(server.IsDeviceConnected("127.0.0.1"));
        }

        [Fact]
        public async Task RunOnADeviceThatIsGoneReportsFailure()
        {
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = FreePort() };

            Assert.False(await elfInfo.Control.RunLuaContentAsync("toast(1)"));
        }

        [Fact]
        public async Task ClearFileRemovesScriptFilesButKeepsTheDeviceKeys()
        {
            var port = FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-2");
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port };
            Assert.True(await elfInfo.Control.UploadFile(new byte[] { 1 }, "a.lua", "lua"));
            Assert.True(await elfInfo.Control.UploadFile(new byte[] { 2 }, "public.key", "config"));

            await elfInfo.Control.ClearFile();

            Assert.Equal(new[] { "config/public.key" }, device.Files.Keys.ToArray());
        }
    }
}
