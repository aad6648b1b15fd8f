/*
 * Backs the group list of the device manager, showing RuntimeData.GroupInfos through a filtered
 * view. Its commands add, copy, rename and delete groups, link a script, edit the group config,
 * and run or stop the group's devices. Each change is saved through the GroupProvider or
 * ElfInfoProvider singleton, and the view is then refreshed. Per-group device counts are
 * recomputed by RefreshGroupCount. The current selection is published as SelectedGroupEvent at
 * startup, on change and whenever a RefreshGroupEvent arrives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Ui.Controls;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;
using ElfControl.Servers.TouchSprite;
using ElfControl.Views;
using Newtonsoft.Json;
using Prism.Events;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class UCGroupViewModel : ViewModelBase
    {
        public UCGroupViewModel()
        {
            // In design mode the view and every command stay null.
            if (this.IsInDesignMode())
                return;
            // The view wraps the shared collection. A later change to a group's Script does not
            // re-run the filter by itself, which is why script changes call RefreshGroup.
            DisplayGroupInfos = new ListCollectionView(RuntimeData.GroupInfos)
            {
                Filter = o => FilterGroupInfo((GroupInfo)o)
            };
            AddGroupCommand = new RelayCommand(() =>
            {
                WinAddGroup winAddGroup = new WinAddGroup(null, "新增分组", "组名:");
                if (winAddGroup.ShowOwnerDialog() == true)
                {
                    // Name clashes are checked by exact, case-sensitive comparison against every
                    // group, system ones included.
                    if (RuntimeData.GroupInfos.Any(x => x.Name == winAddGroup.GroupName))
                    {
                        ZMessageBox.Show("已存在‘" + winAddGroup.GroupName + "’，请更换一个名字");
                    }
                    else
                    {
                        var info = new GroupInfo
                        {
                            Account = RuntimeData.CurrentUser.Account,
                            Name = winAddGroup.GroupName
                        };
                        SingleInstance<GroupProvider>.Instance.Add(info);
                        // Inserting at Count - 1 keeps the current last entry last: with four
                        // entries the new group goes to index 3.
                        RuntimeData.GroupInfos.Insert(RuntimeData.GroupInfos.Count - 1, info);
                        RefreshGroup();
                    }
                }
            });
            GroupRunCommand = new RelayCommand<GroupInfo>(async groupInfo =>
            {
                var elfs = groupInfo.GetElfInfos().ToList();
                // The prompt appears only when the group has devices but no config. An empty group
                // runs nothing without asking.
                if (elfs.Count > 0 && groupInfo.Config == null)
                {
                    if (ZMessageBox.Show(Application.Current.MainWindow, "该分组未设置配置，是否继续？（右键分组设置脚本配置）", "提示", MessageBoxButton.YesNo,
                            EnumPromptType.Info) != MessageBoxResult.Yes)
                        return;
                }

                using (var busy = BusyFactory.Start())
                {
                    // Only free, connected devices run, one after another. The busy text shows
                    // progress such as 2/5 with the alias, or the device name when the alias is
                    // null.
                    var filterElfs = elfs.Where(x => x.LuaStatus == LuaStatus.Free && x.IsConnect).ToList();
                    for (int i = 0; i < filterElfs.Count; i++)
                    {
                        busy.SetText($"执行 {i + 1}/{filterElfs.Count} 设备名称：{(filterElfs[i].DevAlias ?? filterElfs[i].DevName)}");
                        await filterElfs[i].Run();
                    }
                }
            }, groupInfo => groupInfo?.Count > 0 && groupInfo.Script != null);

            GroupStopCommand = new RelayCommand<GroupInfo>(async groupInfo =>
            {
                using (BusyFactory.Start())
                {
                    // Only connected devices that are running are stopped, each awaited in turn.
                    foreach (var elfInfo in groupInfo.GetElfInfos().Where(x => x.LuaStatus == LuaStatus.Run && x.IsConnect))
                    {
                        await elfInfo.Control.StopLuaAsync();
                    }
                }
            }, groupInfo => groupInfo?.Count > 0);

            GroupConfigCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                if (groupInfo.Script == null)
                {
                    ZMessageBox.Show("请先选择脚本（右键分组选择脚本）");
                    return;
                }

                string uiContent = groupInfo.Script.UIContent;
                if (string.IsNullOrWhiteSpace(uiContent))
                {
                    ZMessageBox.Show("缺少配置界面数据");
                    return;
                }

                // A null result or null Data changes nothing. Otherwise the config is stored
                // together with the hash of the UI content it was made for.
                ElfConfigServer.ShowConfigUI(uiContent, groupInfo.Config, false, async d =>
                {
                    if (d?.Data != null)
                    {
                        groupInfo.Config = d.Data;
                        groupInfo.ConfigHashCode = uiContent.GetHashCode();
                        SingleInstance<GroupProvider>.Instance.Update(groupInfo);
                        if (d.IsSync)  //同步到现有设备
                        {
                            var json = JsonConvert.SerializeObject(groupInfo.Config);
                            // Syncing reaches only connected, running devices of this group that
                            // have no config of their own. Each gets the group config as JSON,
                            // then the specialty config under its id.
                            foreach (var elfInfo in RuntimeData.ElfInfos.Where(x =>
                                         x.GroupId == groupInfo.Id && x.IsConnect && x.LuaStatus == LuaStatus.Run && x.Config == null))
                            {
                                await elfInfo.Control.UploadConfigFile(json);
                                await elfInfo.Control.UploadConfigFile(d.SpecialtyConfig, d.SpecialtyId);
                            }
                        }
                    }
                }, groupInfo.DeleteGroupConfig);
            }, groupInfo => groupInfo?.Script != null);

            GroupReNameCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                WinAddGroup winAddGroup = new WinAddGroup(groupInfo.Name, "修改分组", "组名:");
                if (winAddGroup.ShowOwnerDialog() == true)
                {
                    // The group being renamed is excluded, so keeping the same name is accepted.
                    if (RuntimeData.GroupInfos.Any(x => x.Name == winAddGroup.GroupName && x.Id != groupInfo.Id))
                    {
                        ZMessageBox.Show("已存在‘" + winAddGroup.GroupName + "’，请更换一个名字");
                    }
                    else
                    {
                        groupInfo.Name = winAddGroup.GroupName;
                        SingleInstance<GroupProvider>.Instance.Update(groupInfo);
                    }
                }
            });

            CopyGroupCommand = new RelayCommand<GroupInfo>(g =>
            {
                // The copy gets the config, its hash and the script, but not OwnConfigs. The
                // devices stay in the original group.
                WinAddGroup winAddGroup = new WinAddGroup(g.Name + "(2)", "新副本分组", "组名:");
                if (winAddGroup.ShowOwnerDialog() == true)
                {
                    if (RuntimeData.GroupInfos.Any(x => x.Name == winAddGroup.GroupName))
                    {
                        ZMessageBox.Show("已存在‘" + winAddGroup.GroupName + "’，请更换一个名字");
                    }
                    else
                    {
                        var info = new GroupInfo
                        {
                            Account = RuntimeData.CurrentUser.Account,
                            Name = winAddGroup.GroupName,
                            Config = g.Config,
                            ConfigHashCode = g.ConfigHashCode,
                            ScriptId = g.ScriptId,
                            Script = g.Script
                        };
                        SingleInstance<GroupProvider>.Instance.Add(info);
                        RuntimeData.GroupInfos.Insert(RuntimeData.GroupInfos.Count - 1, info);
                        RefreshGroup();
                    }
                }
            });

            GroupDeleteCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, "是否删除分组?", "提示", MessageBoxButton.YesNo,
                        EnumPromptType.Info) == MessageBoxResult.Yes)
                {
                    // Each device of the deleted group becomes ungrouped and takes the current
                    // SoftType. It is saved before the group itself is deleted.
                    foreach (var elfInfo in groupInfo.GetElfInfos())
                    {
                        elfInfo.GroupId = null;
                        elfInfo.Group = null;
                        elfInfo.SoftType = RuntimeData.SoftType;
                        SingleInstance<ElfInfoProvider>.Instance.Update(elfInfo);
                    }

                    SingleInstance<GroupProvider>.Instance.Del(groupInfo);
                    RuntimeData.GroupInfos.Remove(groupInfo);
                    RefreshGroup();
                    // Counts are recomputed because the moved devices now count as ungrouped.
                    RefreshGroupCount();
                }
            });

            //分组关联脚本文件
            GroupSelectScriptCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                // The dialog preselects the current script id, or null when there is none.
                var win = new WinSelectScript(groupInfo.Script?.Id);
                if (win.ShowOwnerDialog() == true)
                {
                    // Choosing the same script again saves nothing. The keep-config prompt appears
                    // only when a group config exists.
                    if (groupInfo.Script?.Id != win.SelectedElfScript.Id)
                    {
                        if (groupInfo.Config != null)
                        {
                            var keepConfig = ZMessageBox.Show(Application.Current.MainWindow, "更换脚本成功，是否保留原来的脚本配置？(新脚本推荐选择：否)", "提示",
                                MessageBoxButton.YesNo, EnumPromptType.Info) == MessageBoxResult.Yes;
                            // Answering no clears the group config, its own configs and the config
                            // of every device in the group, so the new script starts without
                            // settings. Each cleared device is saved, and the group below.
                            if (!keepConfig)
                            {
                                foreach (var elfInfo in RuntimeData.ElfInfos.Where(x => x.GroupId == groupInfo.Id))
                                {
                                    elfInfo.Config = null;
                                    elfInfo.ConfigHashCode = 0;
                                    SingleInstance<ElfInfoProvider>.Instance.Update(elfInfo);
                                }
                                groupInfo.Config = null;
                                groupInfo.OwnConfigs = null;
                            }
                        }

                        groupInfo.ScriptId = win.SelectedElfScript.Id;
                        groupInfo.Script = win.SelectedElfScript;
                        SingleInstance<GroupProvider>.Instance.Update(groupInfo);
                        RefreshGroup();
                    }
                }
            });

            DoubleClickCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                // A double-click on a group without a script opens script selection; otherwise it
                // opens the config editor.
                if (groupInfo.Script == null)
                {
                    GroupSelectScriptCommand.Execute(groupInfo);
                    return;
                }
                GroupConfigCommand.Execute(groupInfo);
            });

            VisibleManageCommand = new RelayCommand<GroupInfo>(groupInfo =>
            {
                var win = new WinGroupManage();
                win.ShowOwnerDialog();

                // After the manage dialog closes, every group is saved. Counts are recomputed
                // because they depend on each group's IsVisible. Selection returns to the first
                // group.
                foreach (var info in RuntimeData.GroupInfos)
                {
                    SingleInstance<GroupProvider>.Instance.Update(info);
                }
                RefreshGroupCount();
                SelectedGroupInfo = RuntimeData.GroupInfos.FirstOrDefault();
            });

            SelectedGroupInfo = RuntimeData.GroupInfos.FirstOrDefault();

            // The handler runs on the UI thread. It republishes the selection and recomputes the
            // counts and the filter.
            this.GetEvent<RefreshGroupEvent>().Subscribe(() =>
            {
                this.GetEvent<SelectedGroupEvent>().Publish(SelectedGroupInfo);
                RefreshGroupCount();
                RefreshGroup();
            }, ThreadOption.UIThread);
            this.GetEvent<SelectedGroupEvent>().Publish(SelectedGroupInfo);
            RefreshGroupCount();
        }


        public ListCollectionView DisplayGroupInfos { get; set; }

        public GroupInfo SelectedGroupInfo
        {
            get => GetProperty<GroupInfo>(() => SelectedGroupInfo);
            set => SetProperty(() => SelectedGroupInfo, value, OnSelectedGroupInfoChange);
        }

        public RelayCommand AddGroupCommand { get; set; }

        public RelayCommand<GroupInfo> GroupRunCommand { get; set; }

        public RelayCommand<GroupInfo> GroupStopCommand { get; set; }

        public RelayCommand<GroupInfo> GroupConfigCommand { get; set; }

        public RelayCommand<GroupInfo> CopyGroupCommand { get; set; }

        public RelayCommand<GroupInfo> GroupReNameCommand { get; set; }

        public RelayCommand<GroupInfo> GroupDeleteCommand { get; set; }

        public RelayCommand<GroupInfo> GroupSelectScriptCommand { get; set; }

        public RelayCommand<GroupInfo> DoubleClickCommand { get; set; }

        public RelayCommand<GroupInfo> VisibleManageCommand { get; set; }

        /// <summary>
        /// last is the previous selection. A null selection publishes nothing.
        /// </summary>
        public void OnSelectedGroupInfoChange(GroupInfo last)
        {
            if (SelectedGroupInfo == null)
                return;
            if (SelectedGroupInfo.Type == GroupType.Add)
            {
                // Picking an Add-type entry is undone by restoring last through the dispatcher,
                // after the current change finishes. This SetProperty call passes no change
                // callback, so nothing is published for the restore.
                DispatcherHelper.BeginInvoke(() => SetProperty(() => SelectedGroupInfo, last));
                return;
            }

            this.GetEvent<SelectedGroupEvent>().Publish(SelectedGroupInfo);
        }

        /// <summary>
        /// Only devices whose SoftType equals RuntimeData.SoftType are counted. The all-devices
        /// system group counts those that are ungrouped or in a visible group. The ungrouped system
        /// group counts those with a null GroupId. A custom group counts its own devices while the
        /// device's group is visible. Any other system name or group type keeps its old Count.
        /// </summary>
        void RefreshGroupCount()
        {
            foreach (var groupInfo in RuntimeData.GroupInfos)
            {
                switch (groupInfo.Type)
                {
                    case GroupType.System:
                        switch (groupInfo.Name)
                        {
                            case "全部设备":
                                groupInfo.Count = RuntimeData.ElfInfos.Count(x => x.SoftType == RuntimeData.SoftType && (x.Group == null || x.Group.IsVisible));
                                break;
                            case "未分组设备":
                                groupInfo.Count = RuntimeData.ElfInfos.Count(x => x.SoftType == RuntimeData.SoftType && x.GroupId == null);
                                break;
                        }
                        break;
                    case GroupType.Custom:
                        groupInfo.Count = RuntimeData.ElfInfos.Count(x => x.SoftType == RuntimeData.SoftType && x.GroupId == groupInfo.Id && (x.Group == null || x.Group.IsVisible));
                        break;
                }
            }
        }

        /// <summary>
        /// A custom group with a script is shown only when the script's SoftType matches the
        /// current one. Groups without a script, and non-custom groups, are always shown.
        /// </summary>
        bool FilterGroupInfo(GroupInfo info)
        {
            if (info.Type == GroupType.Custom && info.Script != null)
            {
                return info.Script.SoftType == RuntimeData.SoftType;
            }

            return true;
        }

        void RefreshGroup()
        {
            // Every command that changes a group's presence or script calls this helper to
            // re-apply the filter.
            DisplayGroupInfos.RefreshEx();
        }
    }
}
