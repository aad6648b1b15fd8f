using System.Linq;
using ElfControl.Data;
using ElfControl.Entitys;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Providers;
using ElfControl.ViewModels;
using GalvaTro.Models.Datas;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class ProviderTests
    {
        public ProviderTests() => TestDb.Init();

        [Fact]
        public void GroupIsAddedKeptAndDeleted()
        {
            var group = new GroupInfo { Name = "farm", Account = "elf", Sort = 2 };
            GroupProvider.Instance.Add(group);

            var stored = GroupProvider.Instance.FindAll(x => x.Account == "elf").Single();
            Assert.NotSame(group, stored);
            Assert.Equal(("farm", GroupType.Custom, 2), (stored.Name, stored.Type, stored.Sort));

            GroupProvider.Instance.Del(stored);
            Assert.Empty(GroupProvider.Instance.FindAll(x => x.Account == "elf"));
        }

        [Fact]
        public void ARecordedActionIsListedAndDeletedFromTheStore()
        {
            SingleInstance<ScriptActionProvider>.Instance.Add(new ScriptActions { Name = "swipe up" });
            var vm = new WinActionManageViewModel();
            var action = vm.ScriptActions.Single(x => x.Name == "swipe up");

            vm.DelCommand.Execute(action);

            Assert.DoesNotContain(vm.ScriptActions, x => x.Name == "swipe up");
            Assert.DoesNotContain(SingleInstance<ScriptActionProvider>.Instance.FindAll(), x => x.Name == "swipe up");
        }

        [Fact]
        public void ATempScriptIsEditedSavedAndSentToTheDevices()
        {
            SingleInstance<TempScriptProvider>.Instance.Add(new TempScript { Name = "daily", Content = "toast(1)" });
            string sent = null;
            this.GetEvent<RunTempScriptEvent>().Subscribe(x => sent = x);
            var vm = new WinTempScriptViewModel();

            vm.SelectedTempScript = vm.TempScripts.Single(x => x.Name == "daily");
            vm.Content = "toast(2)";
            vm.SaveCommand.Execute();
            vm.RunCommand.Execute();

            Assert.Equal("toast(2)", SingleInstance<TempScriptProvider>.Instance.FindAll().Single(x => x.Name == "daily").Content);
            Assert.Equal("toast(2)", sent);
        }
    }
}
