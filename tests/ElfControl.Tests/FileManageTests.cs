using System;
using System.Linq;
using System.Threading.Tasks;
using Device;
using ElfControl.Entitys;
using ElfControl.ViewModels;
using Xunit;

namespace ElfControl.Tests
{
    public class FileManageTests
    {
        [Fact]
        public async Task TheFileManagerListsTheRootAndGoesBackAFolder()
        {
            RuntimeData.SoftType = SoftType.TouchSprite;
            var port = DeviceTests.FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-5");
            device.Files["lua/a.lua"] = new byte[] { 1 };
            device.Files["lua/sub/deep/b.lua"] = new byte[] { 2 };
            var vm = new WinFileManageViewModel
            {
                ElfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port }
            };

            vm.RefreshRoot();
            await Listed(vm, "sub", "a.lua");

            // FileItemCommand (open a folder) and DelFileCommand also hold WPF windows and message boxes,
            // which cannot load here, so the opened folder's path is set as FileItemCommand sets it.
            vm.NavigatePath = "/sub/deep";
            vm.BackCommand.Execute();
            Assert.Equal("/sub", vm.NavigatePath);
            await Listed(vm, "deep");
        }

        private static async Task Listed(WinFileManageViewModel vm, params string[] names)
        {
            Func<bool> done = () => vm.FileMenuList?.Select(x => x.Name).SequenceEqual(names) == true;
            for (var i = 0; i < 50 && !done(); i++) await Task.Delay(100);
            Assert.Equal(names, vm.FileMenuList.Select(x => x.Name));
        }
    }
}
