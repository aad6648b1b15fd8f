using System;
using System.IO;
using ElfControl.ViewModels;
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

        [Fact]
        public void TheSettingsPageShowsTheUserSettingsAndWritesChangesBack()
        {
            var config = Extensions.Extensions.GetUserConfig();
            config.ScreenShotDir = "/no/such/folder";
            config.ApiKey = "key";

            var vm = new UCSetupViewModel();
            Assert.Equal("key", vm.ApiKey);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), vm.ScreenShotDir);
            Assert.Equal(vm.ScreenShotDir, config.ScreenShotDir);

            vm.ImageQuality = 55;
            Assert.Equal(55, config.ImageQuality);
        }
    }
}
