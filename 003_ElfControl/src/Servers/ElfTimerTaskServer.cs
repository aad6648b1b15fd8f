using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalvaTro.Wpf.Util;
using ElfControl.Data;

namespace ElfControl.Servers
{
    public static class ElfTimerTaskServer
    {
        public static void Init()
        {
            TimerServer.AddSecAction(() =>
            {
                var tasks = SingleInstance<TimerTaskProvider>.Instance.FindAll(x => x.IsOpen);
                foreach (var task in tasks)
                {
                    switch (task.TimerType)
                    {
                        case TimerType.Once:
                            if ((int)(task.StartTime - DateTime.Now).TotalSeconds == 0)
                            {
                                Run(task);
                                task.IsOpen = false;
                                SingleInstance<TimerTaskProvider>.Instance.Update(task);
                            }
                            break;
                        case TimerType.Cycle:
                            if (DateTime.Now.Hour == task.StartTime.Hour
                            && DateTime.Now.Minute == task.StartTime.Minute
                            && DateTime.Now.Second == task.StartTime.Second)
                            {
                                Run(task);
                            }
                            break;
                        case TimerType.Interval:
                            if (task.NextRunTime == null)
                            {
                                task.NextRunTime = DateTime.Now.AddSeconds(task.Interval.TotalSeconds);
                                SingleInstance<TimerTaskProvider>.Instance.Update(task);
                            }

                            if ((int)(task.NextRunTime.Value - DateTime.Now).TotalSeconds <= 0)
                            {
                                Run(task);
                                task.NextRunTime = DateTime.Now.AddSeconds(task.Interval.TotalSeconds);
                                SingleInstance<TimerTaskProvider>.Instance.Update(task);
                            }

                            break;
                    }
                }
            });
        }

        private static void Run(TimerTask task)
        {
            Task.Run(async () =>
            {
                Console.WriteLine($"执行定时任务： {task.TaskType.GetDescription()} {task.GroupNamesFormat}");
                switch (task.TaskType)
                {
                    case TaskType.Run:
                        await Run(task.GroupIds);
                        break;
                    case TaskType.Stop:
                        await Stop(task.GroupIds);
                        break;
                    case TaskType.Rerun:
                        await Stop(task.GroupIds);
                        await Task.Delay(500);
                        await Run(task.GroupIds);
                        break;
                    case TaskType.Stop2:
                        await Stop(task.GroupIds, 1);
                        break;
                    case TaskType.Stop3:
                        await Stop(task.GroupIds, 2);
                        break;
                    case TaskType.LastRun:
                        await LastRun(task.GroupIds);
                        break;
                    case TaskType.LastRerun:
                        await Stop(task.GroupIds);
                        await Task.Delay(500);
                        await LastRun(task.GroupIds);
                        break;
                    case TaskType.MoveGroupRun:
                        GroupInfo targetGroup = RuntimeData.GroupInfos.FirstOrDefault(x => x.Id == task.MoveGroupId);
                        if (targetGroup?.Script != null)
                        {
                            await Stop(task.GroupIds);
                            await Task.Delay(500);

                            IEnumerable<ElfInfo> elfInfos = RuntimeData.ElfInfos.Where(x => task.GroupIds.Contains(x.GroupId));
                            foreach (ElfInfo elfInfo in elfInfos)
                            {
                                await elfInfo.MoveGroup(targetGroup, false);
                            }

                            //更新组成员显示
                            DispatcherHelper.Invoke(() =>
                            {
                                WpfExtensionMethods.GetEvent<RefreshGroupEvent>(1).Publish();
                            });

                            await Run(new string[] { targetGroup.Id });
                        }

                        break;
                }
            });
        }

        private static async Task Run(IEnumerable<string> groupIds)
        {
            IEnumerable<ElfInfo> elfInfos = RuntimeData.ElfInfos.Where(x => groupIds.Contains(x.GroupId) && x.Group.Script != null && x.LuaStatus != LuaStatus.Run);
            foreach (ElfInfo elfInfo in elfInfos)
            {
                await elfInfo.Run(LockRunType.LockOnce);
            }
        }

        private static async Task Stop(IEnumerable<string> groupIds, int mode = 0)
        {
            IEnumerable<ElfInfo> elfInfos = RuntimeData.ElfInfos.Where(x => groupIds.Contains(x.GroupId) && x.IsConnect && x.LuaStatus == LuaStatus.Run);
            foreach (ElfInfo elfInfo in elfInfos)
            {
                await elfInfo.Control.StopLuaAsync(mode);
            }
        }

        private static async Task LastRun(IEnumerable<string> groupIds)
        {
            IEnumerable<ElfInfo> elfInfos = RuntimeData.ElfInfos.Where(x => groupIds.Contains(x.GroupId) && x.Group.Script != null && x.LuaStatus != LuaStatus.Run);
            foreach (ElfInfo elfInfo in elfInfos)
            {
                await elfInfo.RunLast();
            }
        }
    }
}
