using System.Linq;
using ElfControl.Entitys;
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
    }
}
