using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElfControl.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AppSettingsLoadFromTheirFileAndSaveBackToIt()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "AppConfig.json");
            File.WriteAllText(file, "{\"Account\":\"elf\"}");
            Extensions.Extensions.AppConfigFile = file;

            Assert.Equal("elf", Extensions.Extensions.GetAppConfig().Account);
            Extensions.Extensions.GetAppConfig().IsLoginRemember = true;
            Extensions.Extensions.SaveAppConfig();

            var saved = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("elf", (string)saved["Account"]);
            Assert.True((bool)saved["IsLoginRemember"]);
        }
    }
}
