using System.Reflection;
using System.Threading.Tasks;
using AccountServer;
using ElfControl.Servers;
using GalvaTro.Models.Datas;
using Xunit;

namespace ElfControl.Tests
{
    public class UpdateTests
    {
        // UpdateIf and Update end in ZMessageBox (WPF) and Init's timer first checks after 600 passes,
        // so the check itself, which both run, is called here.
        private static Task<GameVersion> GetVersion() => (Task<GameVersion>)typeof(SoftUpdateServer)
            .GetMethod("GetVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        [Fact]
        public async Task TheUpdateCheckReadsTheServersVersionAndNoneWhenTheServerIsGone()
        {
            using (var server = new UpdateServerStandIn(9005))
            {
                server.Publish(1, "V1.2.0.0", "http://127.0.0.1:9005/soft/");
                var version = await GetVersion();
                Assert.Equal("V1.2.0.0", version.Version);
                Assert.Equal("http://127.0.0.1:9005/soft/", version.Url);
            }

            Assert.Null(await GetVersion());
        }
    }
}
