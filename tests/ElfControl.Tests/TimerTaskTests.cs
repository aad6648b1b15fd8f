using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Device;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.Servers;
using Xunit;

namespace ElfControl.Tests
{
    [Collection("db")]
    public class TimerTaskTests
    {
        public TimerTaskTests() => TestDb.Init();

        /// <summary>
        /// A device of the group runs a script; the task is stored and the timer server started,
        /// and the device must be stopped by it.
        /// </summary>
        private static async Task TaskStopsTheGroupsRunningDevice(TimerTask task, string group)
        {
            var port = DeviceTests.FreePort();
            using var device = new TouchSpriteDeviceStandIn(port, "dev-" + group);
            var elfInfo = new ElfInfo { SoftType = SoftType.TouchSprite, Ip = "127.0.0.1", Port = port, GroupId = group };
            await elfInfo.Control.RunLuaContentAsync("toast(1)");
            elfInfo.LuaStatus = LuaStatus.Run;
            elfInfo.IsConnect = true;
            RuntimeData.ElfInfos = new ObservableCollection<ElfInfo> { elfInfo };
            task.GroupIds = new List<string> { group };
            TimerTaskProvider.Instance.Add(task);

            ElfTimerTaskServer.Init();
            Assert.NotNull(device.RunningScript);
            for (var i = 0; i < 40 && device.RunningScript != null; i++) await Task.Delay(200);

            Assert.Null(device.RunningScript);
        }

        [Fact]
        public async Task OnceTaskStopsTheGroupsRunningDevicesAtItsTimeAndCloses()
        {
            var task = new TimerTask
            {
                IsOpen = true, TimerType = TimerType.Once, TaskType = TaskType.Stop, StartTime = DateTime.Now.AddSeconds(2)
            };

            await TaskStopsTheGroupsRunningDevice(task, "g-timer");
            Assert.False(TimerTaskProvider.Instance.FindAll(x => x.Id == task.Id).Single().IsOpen);
        }

        [Fact]
        public async Task AnIntervalTaskWhoseNextRunHasPassedRunsAndIsRescheduled()
        {
            var task = new TimerTask
            {
                IsOpen = true, TimerType = TimerType.Interval, TaskType = TaskType.Stop, Interval = TimeSpan.FromMinutes(5),
                NextRunTime = DateTime.Now.AddMinutes(-10)
            };

            await TaskStopsTheGroupsRunningDevice(task, "g-interval");
            Assert.True(TimerTaskProvider.Instance.FindAll(x => x.Id == task.Id).Single().NextRunTime > DateTime.Now);
        }
    }
}
