using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AccountServer;
using ElfControl.Entitys;
using ElfControl.Servers;
using GalvaTro.Models.Datas;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("web server")]
    public class UpdateTests
    {
        // UpdateIf and Update end in ZMessageBox (WPF) and Init's timer first checks after 600 passes,
        // so the check itself, which both run, is called here.
        private static Task<GameVersion> GetVersion() => (Task<GameVersion>)typeof(SoftUpdateServer)
            .GetMethod("GetVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        [Fact]
        public async Task TheUpdateCheckReadsTheServersVersionAndNoneWhenTheServerIsGone()
        {
            using (var server = new WebServerStandIn())
            {
                server.Publish(1, "V1.2.0.0", "http://127.0.0.1:9005/soft/");
                var version = await GetVersion();
                Assert.Equal("V1.2.0.0", version.Version);
                Assert.Equal("http://127.0.0.1:9005/soft/", version.Url);
            }

            Assert.Null(await GetVersion());
        }

        [Fact]
        public async Task AScriptFromTheSourceIsFoundDownloadedAndUnpacked()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("main.lua").Open()))
            {
                writer.Write("toast('hi')");
            }

            using var server = new WebServerStandIn();
            server.PublishScript("m1", "1.1", zip.ToArray());

            Assert.Null(await ElfSourceUpdateServer.GetUpdateInfo("unknown"));
            var info = await ElfSourceUpdateServer.GetUpdateInfo("m1");
            Assert.Equal("1.1", info.Version);

            var files = await ElfSourceUpdateServer.DownloadRes(info);
            Assert.True(ElfSourceUpdateServer.HasRunFile(files));
            Assert.Equal("toast('hi')", File.ReadAllText(files.Single()));

            // a module id that leaves the res folder is not downloaded
            Assert.Null(await ElfSourceUpdateServer.DownloadRes(new ElfUpdateInfo { ModuleId = "../m1", ResUrl = info.ResUrl }));
            Directory.Delete("res", true);
        }
    }
}
