/*
 * Drives the device list screen by keeping a filtered, sorted view over the shared
 * RuntimeData.ElfInfos collection, tracking checkbox selection and the enable flags that depend on
 * it, and running commands over the checked devices. Nearly every query goes through GroupWhere
 * and FilterElfInfo, so the search text, the current group, the soft type and the status filter
 * decide which devices a command touches. After selection or status changes, RefreshAllowRun
 * recomputes the Allow flags and the per-status counts on the UI thread. The constructor restores
 * column and render settings from the user config, wires the commands and event subscriptions, and
 * then starts two endless background loops. These loops poll device status, retry authorization
 * for denied devices and render preview images.
 */
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;
using ElfControl.Servers;
using ElfControl.Servers.Interfaces;
using ElfControl.Servers.TouchSprite;
using ElfControl.Views;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    /// <summary>
    /// Properties use the base class's expression-based GetProperty/SetProperty; where a setter
    /// passes a callback, that callback holds the side effect, such as writing to the user config.
    /// Calling SetProperty directly without a callback, as several places here do, updates and
    /// notifies the value without running that side effect.
    /// </summary>
    public class UCElfListViewModel : ViewModelBase
    {
        /// <summary>
        /// 上一次授权刷新状态
        /// </summary>
        private DateTime? _lastRefreshStatusTime = null;
        /// <summary>
        /// 搜索文本时间
        /// </summary>
        private DateTime _searchTextTime = DateTime.Now;
        /// <summary>
        /// Set when windows are closed as part of moving sync control to another device. The
        /// WinMobile Closing handler reads it to decide whether to switch sync mode off, then
        /// clears it, so it only lives for one close.
        /// </summary>
        private bool _flagSwitchView = false;
        /// <summary>
        /// Keeps the ping test in the context menu from starting a second run while one is in
        /// progress. It is cleared after the background ping loop returns.
        /// </summary>
        private bool _testNet = false;

        /// <summary>
        /// 投屏软件类型
        /// </summary>
        public SoftType SoftType
        {
            get => GetProperty(() => SoftType);
            set => SetProperty(() => SoftType, value);
        }
        /// <summary>
        /// Created once in the constructor with FilterElfInfo as its filter (status filter
        /// included) and an ascending device-name sort. In this class the view is only re-filtered
        /// through RefreshEx in RefreshGroupList. The RefreshStatus loop also skips its work while
        /// this is still null.
        /// </summary>
        public ListCollectionView DisplayElfInfos { get; set; }
        /// <summary>
        /// The index selects the preview render interval in 100 ms steps: the value stored is
        /// (index + 1) * 100, so index 0 gives 100 ms and index 4 gives 500 ms. The constructor
        /// applies the inverse, RenderSleep / 100 - 1, so a stored 300 maps back to index 2.
        /// </summary>
        public int RenderSleepIndex
        {
            get => GetProperty(() => RenderSleepIndex);
            set => SetProperty(() => RenderSleepIndex, value, () =>
            {
                this.GetUserConfig().RenderSleep = (RenderSleepIndex + 1) * 100;
            });
        }
        public GroupInfo CurrentGroupInfo
        {
            get => GetProperty(() => CurrentGroupInfo);
            set => SetProperty(() => CurrentGroupInfo, value);
        }
        public ObservableCollection<StatusFilter> StatusFilters
        {
            get => GetProperty(() => StatusFilters);
            set => SetProperty(() => StatusFilters, value);
        }
        /// <summary>
        /// Plain auto-property with no change notification. It is set only by the StatusFilterEvent
        /// handler and read by FilterElfInfo and RefreshAllowRun.
        /// </summary>
        public DevStatus StatusFilter { get; set; }

        public ElfInfo SelectedElfInfo
        {
            get => GetProperty(() => SelectedElfInfo);
            // Selecting a row unchecks every other device that passes the current filters, then
            // flips the selected device's own check. The result is that at most that one device
            // stays checked among the visible ones. UnCheckAll is then recomputed over the whole
            // collection through SetProperty without a callback, so the header checkbox updates
            // without rewriting any device checks.
            set => SetProperty(() => SelectedElfInfo, value, (last) =>
            {
                // Clearing the selection (null) leaves all checks as they are.
                if (SelectedElfInfo == null) return;

                foreach (var info in GroupWhere(x => x != SelectedElfInfo))
                {
                    info.IsChecked = false;
                }
                SelectedElfInfo.IsChecked = !SelectedElfInfo.IsChecked;
                //刷新 UnCheckAllBoolean 状态
                SetProperty(() => UnCheckAll, RuntimeData.ElfInfos.All(x => x.IsChecked));
                RefreshAllowRun(false);
            });
        }

        /// <summary>
        /// Header checkbox. When the UI sets it, its callback copies the value into IsChecked on
        /// every device that passes the filters. Other code syncs it from device state with a bare
        /// SetProperty, so that loop does not run.
        /// </summary>
        public bool UnCheckAll
        {
            get => GetProperty(() => UnCheckAll);
            set => SetProperty(() => UnCheckAll, value, () =>
            {
                foreach (var info in GroupWhere())
                {
                    info.IsChecked = UnCheckAll;
                }
                RefreshAllowRun(false);
            });
        }
        /// <summary>
        /// Computed rather than stored, so RefreshAllowRun raises its change notification by name
        /// whenever SelectCount is recomputed.
        /// </summary>
        public bool AllowSyncControl => SelectCount > 1;
        public bool SyncControl
        {
            get => GetProperty(() => SyncControl);
            set => SetProperty(() => SyncControl, value, () =>
            {
                // Turning sync on branches on how many filtered devices are checked, connected and
                // have a window open. With two or more, all windows are closed and the first
                // eligible checked device is reopened. With none, the first eligible device is
                // opened. With exactly one, that device becomes the main control target. Eligible
                // means connected and not in Error or Denied state; if none qualifies,
                // FirstOrDefault yields null and the double-click command returns at once.
                if (SyncControl)
                {
                    RuntimeData.SyncControl = true;

                    var count = GroupCount(x => x.IsChecked && x.IsConnect && x.ShowWindow != null);
                    if (count > 1)
                    {
                        // CloseAllWindow sets _flagSwitchView before each close, so the Closing
                        // handlers fired here do not switch sync mode back off.
                        CloseAllWindow();
                        RowDoubleClickCommand.Execute(GroupWhere().FirstOrDefault(x => x.IsChecked && x.IsConnect && x.LuaStatus != LuaStatus.Error && x.LuaStatus != LuaStatus.Denied));
                    }
                    else if (count == 0)
                    {
                        RowDoubleClickCommand.Execute(GroupWhere().FirstOrDefault(x => x.IsChecked && x.IsConnect && x.LuaStatus != LuaStatus.Error && x.LuaStatus != LuaStatus.Denied));
                    }
                    else
                    {
                        // First cannot throw here: count == 1 was computed with the same filter
                        // and predicate, so exactly one match exists.
                        RuntimeData.MainControlIp = GroupWhere().First(x => x.IsChecked && x.IsConnect && x.ShowWindow != null).Ip;
                    }
                }
                else
                {
                    RuntimeData.SyncControl = false;
                }
            });
        }

        public ViewSize ViewSize
        {
            get => GetProperty(() => ViewSize);
            set => SetProperty(() => ViewSize, value);
        }
        /// <summary>
        /// Written by RefreshAllowRun as the number of checked devices passing all filters. It
        /// feeds AllowSyncControl, the context menu CanExecute checks and the "@" header text.
        /// </summary>
        public int SelectCount
        {
            get => GetProperty(() => SelectCount);
            set => SetProperty(() => SelectCount, value);
        }
        /// <summary>
        /// Cleared while a refresh, scan or reconnect is running and set again when it ends. This
        /// keeps those actions from overlapping.
        /// </summary>
        public bool AllowRefresh
        {
            get => GetProperty(() => AllowRefresh);
            set => SetProperty(() => AllowRefresh, value);
        }
        /// <summary>
        /// This flag and the Allow flags after it (except AllowRefresh) are written only by
        /// RefreshAllowRun, from the current checks, connection states and Lua statuses.
        /// </summary>
        public bool AllowDevElfConfig
        {
            get => GetProperty(() => AllowDevElfConfig);
            set => SetProperty(() => AllowDevElfConfig, value);
        }
        public bool AllowFileAdmin
        {
            get => GetProperty(() => AllowFileAdmin);
            set => SetProperty(() => AllowFileAdmin, value);
        }
        public bool AllowSelectedOnce
        {
            get => GetProperty(() => AllowSelectedOnce);
            set => SetProperty(() => AllowSelectedOnce, value);
        }
        public bool AllowRun
        {
            get => GetProperty(() => AllowRun);
            set => SetProperty(() => AllowRun, value);
        }
        public bool AllowStop
        {
            get => GetProperty(() => AllowStop);
            set => SetProperty(() => AllowStop, value);
        }

        public bool AllowDelete
        {
            get => GetProperty(() => AllowDelete);
            set => SetProperty(() => AllowDelete, value);
        }
        public bool AllowLightLevel
        {
            get => GetProperty(() => AllowLightLevel);
            set => SetProperty(() => AllowLightLevel, value);
        }
        public bool AllowVolumeLevel
        {
            get => GetProperty(() => AllowVolumeLevel);
            set => SetProperty(() => AllowVolumeLevel, value);
        }
        /// <summary>
        /// Starts as true. ViewSwitchCommand toggles it. The render loop draws device previews only
        /// while it is false.
        /// </summary>
        public bool IsListView
        {
            get => GetProperty(() => IsListView);
            set => SetProperty(() => IsListView, value);
        }

        public string SearchText
        {
            get => GetProperty(() => SearchText);
            // Every change goes to OnSearchText, which debounces the group refresh. FilterElfInfo
            // reads the current text directly.
            set => SetProperty(() => SearchText, value, OnSearchText);
        }
        /// <summary>
        /// Integer copy of the orientation. It is taken from RotateEvent or from the selected group
        /// in RefreshGroupList.
        /// </summary>
        public int ScreenDirection
        {
            get => GetProperty(() => ScreenDirection);
            set => SetProperty(() => ScreenDirection, value);
        }
        /// <summary>
        /// Each column toggle writes its value straight into the user config. The constructor reads
        /// these back from the same config in the same order.
        /// </summary>
        public bool ColDisplayDevName
        {
            get => GetProperty(() => ColDisplayDevName);
            set => SetProperty(() => ColDisplayDevName, value, () => this.GetUserConfig().ColDisplayDevName = ColDisplayDevName);
        }
        public bool ColDisplayDevAlias
        {
            get => GetProperty(() => ColDisplayDevAlias);
            set => SetProperty(() => ColDisplayDevAlias, value, () => this.GetUserConfig().ColDisplayDevAlias = ColDisplayDevAlias);
        }
        public bool ColDisplayCharging
        {
            get => GetProperty(() => ColDisplayCharging);
            set => SetProperty(() => ColDisplayCharging, value, () => this.GetUserConfig().ColDisplayCharging = ColDisplayCharging);
        }
        public bool ColDisplaySysVer
        {
            get => GetProperty(() => ColDisplaySysVer);
            set => SetProperty(() => ColDisplaySysVer, value, () => this.GetUserConfig().ColDisplaySysVer = ColDisplaySysVer);
        }
        public bool ColDisplayDeviceId
        {
            get => GetProperty(() => ColDisplayDeviceId);
            set => SetProperty(() => ColDisplayDeviceId, value, () => this.GetUserConfig().ColDisplayDeviceId = ColDisplayDeviceId);
        }
        public bool ColDisplayIp
        {
            get => GetProperty(() => ColDisplayIp);
            set => SetProperty(() => ColDisplayIp, value, () => this.GetUserConfig().ColDisplayIp = ColDisplayIp);
        }
        public bool ColDisplayRemark
        {
            get => GetProperty(() => ColDisplayRemark);
            set => SetProperty(() => ColDisplayRemark, value, () => this.GetUserConfig().ColDisplayRemark = ColDisplayRemark);
        }
        public bool ColDisplayTest
        {
            get => GetProperty(() => ColDisplayTest);
            set => SetProperty(() => ColDisplayTest, value, () => this.GetUserConfig().ColDisplayTest = ColDisplayTest);
        }
        public bool ColDisplayUserStatus
        {
            get => GetProperty(() => ColDisplayUserStatus);
            set => SetProperty(() => ColDisplayUserStatus, value, () => this.GetUserConfig().ColDisplayUserStatus = ColDisplayUserStatus);
        }
        /// <summary>
        /// Built once by InitContextMenu. Its Opened handler rewrites visibility and headers each
        /// time the menu opens.
        /// </summary>
        public ContextMenu ContextMenu
        {
            get => GetProperty(() => ContextMenu);
            set => SetProperty(() => ContextMenu, value);
        }


        /// <summary>
        /// All commands are assigned in the constructor. Many device commands act on GroupWhere(x
        /// =&gt; x.IsChecked &amp;&amp; x.IsConnect): checked, connected devices that also pass the
        /// search, group, soft type and status filters. Devices hidden by a filter are never
        /// touched, even if they are checked.
        /// </summary>
        public RelayCommand<ElfInfo> RowDoubleClickCommand { get; set; }
        public RelayCommand<ElfInfo> RowClickCommand { get; set; }
        public RelayCommand RefreshCommand { get; set; }
        public RelayCommand RefreshStatusCommand { get; set; }
        public RelayCommand ScanCommand { get; set; }
        public RelayCommand SearchLanCommand { get; set; }
        public RelayCommand RunCommand { get; set; }
        public RelayCommand RunLastCommand { get; set; }
        public RelayCommand RunLockCommand { get; set; }
        public RelayCommand StopCommand { get; set; }
        public RelayCommand DeleteCommand { get; set; }
        public RelayCommand LightLevelCommand { get; set; }
        public RelayCommand VolumeLevelCommand { get; set; }
        public RelayCommand HomeCommand { get; set; }
        public RelayCommand ClearAppCommand { get; set; }
        public RelayCommand RunTempScriptCommand { get; set; }
        public RelayCommand ViewSwitchCommand { get; set; }
        public RelayCommand FileAdminCommand { get; set; }
        public RelayCommand SendFileCommand { get; set; }
        public RelayCommand SendBigFileCommand { get; set; }
        public RelayCommand InstallIPACommand { get; set; }
        public RelayCommand InstallDEBCommand { get; set; }
        public RelayCommand UnInstallDEBCommand { get; set; }
        public RelayCommand LogoutCommand { get; set; }
        public RelayCommand RepairControlCommand { get; set; }
        public RelayCommand RebootCommand { get; set; }
        public RelayCommand RepairCommand { get; set; }
        public RelayCommand ClearFileCommand { get; set; }
        public RelayCommand UpdateDevNameCommand { get; set; }
        public RelayCommand UpdateDevAliasCommand { get; set; }
        public RelayCommand SyncDevAliasCommand { get; set; }
        public RelayCommand AllSelectedCommand { get; set; }
        public RelayCommand InvertSelectedCommand { get; set; }
        public RelayCommand DevElfConfigCommand { get; set; }
        public RelayCommand TimerCommand { get; set; }

        /// <summary>
        /// Order matters here. Settings and filters are set up before the view is created, the
        /// commands exist before the event handlers that call them, and the background loops and
        /// UDP listener start last, once DisplayElfInfos has been assigned.
        /// </summary>
        public UCElfListViewModel()
        {
            IsListView = true;
            var userConfig = this.GetUserConfig();
            // Goes through SetProperty directly instead of the setter, so the setter's callback
            // does not write the value it just read back into the config.
            SetProperty(() => RenderSleepIndex, userConfig.RenderSleep / 100 - 1);
            // One entry per DevStatus case that RefreshStatusCount and FilterElfInfo handle. Only
            // All starts checked, matching the unfiltered initial state.
            StatusFilters = new ObservableCollection<StatusFilter>()
            {
                new StatusFilter{Status = DevStatus.All,IsChecked = true},
                new StatusFilter{Status = DevStatus.Connect},
                new StatusFilter{Status = DevStatus.UnConnect},
                new StatusFilter{Status = DevStatus.Free},
                new StatusFilter{Status = DevStatus.Run},
                new StatusFilter{Status = DevStatus.Error},
                new StatusFilter{Status = DevStatus.Timeout},
                new StatusFilter{Status = DevStatus.Denied},
                new StatusFilter{Status = DevStatus.EmptyState},
            };
            ViewSize = ViewSize.Middle;
            ColDisplayDevName = userConfig.ColDisplayDevName;
            ColDisplayDevAlias = userConfig.ColDisplayDevAlias;
            ColDisplayCharging = userConfig.ColDisplayCharging;
            ColDisplaySysVer = userConfig.ColDisplaySysVer;
            ColDisplayDeviceId = userConfig.ColDisplayDeviceId;
            ColDisplayIp = userConfig.ColDisplayIp;
            ColDisplayRemark = userConfig.ColDisplayRemark;
            ColDisplayTest = userConfig.ColDisplayTest;
            ColDisplayUserStatus = userConfig.ColDisplayUserStatus;

            // The filter calls FilterElfInfo with containStatus left at true, so the displayed
            // list respects the status filter, while the per-status counts ignore it.
            DisplayElfInfos = new ListCollectionView(RuntimeData.ElfInfos)
            {
                Filter = o => FilterElfInfo(o as ElfInfo),
                CustomSort = new ElfInfoDevNameComparer(ListSortDirection.Ascending),
            };
            // Opens a WinMobile window for a device, or brings its existing window forward, while
            // keeping sync mode, the five-window limit and the check state consistent.
            RowDoubleClickCommand = new RelayCommand<ElfInfo>(async (info) =>
            {
                if (info == null) return;
                // If a window already exists, a background task waits 200 ms, then restores, shows
                // and focuses the window on the dispatcher, and no other step runs.
                if (info.ShowWindow != null)
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(200);
                        DispatcherHelper.Invoke(() =>
                        {
                            info.ShowWindow.WindowState = WindowState.Normal;
                            info.ShowWindow.Show();
                            info.ShowWindow.Focus();
                        });
                    });
                    return;
                }
                // A disconnected device gets one status query first, which can change IsConnect
                // before the connection check further down.
                if (!info.IsConnect)
                {
                    await info.Control.GetStatus(info);
                }
                // In sync mode only one window stays open. If a checked, connected device already
                // has one, the flag marks this as a switch so the Closing handler keeps sync on,
                // and then all windows are closed.
                if (RuntimeData.SyncControl)
                {
                    if (GroupCount(x => x.IsChecked && x.IsConnect && x.ShowWindow != null) >= 1)
                    {
                        _flagSwitchView = true;
                    }
                    CloseAllWindow();
                }
                // The limit counts open windows across the whole collection, not only visible
                // devices. A sixth request shows a message and returns.
                if (RuntimeData.ElfInfos.Count(x => x.ShowWindow != null) >= 5)
                {
                    ZMessageBox.Show("最大支持同时显示5台设备");
                    return;
                }
                if (!info.IsConnect)
                {
                    ZMessageBox.Show("请连接设备");
                    return;
                }
                // Under the EasyClick soft type the device must also report its automation server
                // as open.
                if (RuntimeData.SoftType == SoftType.EasyClick && !info.IsOpenServer)
                {
                    ZMessageBox.Show("请开启自动化服务");
                    return;
                }
                // Checked again after the awaited status call, so a window opened in the meantime
                // is not duplicated.
                if (info.ShowWindow != null) return;

                var win = new WinMobile(info) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                // On close the device's window reference is cleared. If the close was not part of
                // a switch and sync mode is on, sync mode is turned off in both the property and
                // RuntimeData. The switch flag is reset either way.
                win.Closing += (s, e) =>
                {
                    info.ShowWindow = null;

                    if (!_flagSwitchView && RuntimeData.SyncControl)
                    {
                        SyncControl = false;
                        RuntimeData.SyncControl = false;
                    }
                    _flagSwitchView = false;
                };
                info.ShowWindow = win;
                // With the topmost option the window is shown at once. Otherwise it is shown and
                // focused through the same 200 ms background delay used for existing windows.
                if (this.GetUserConfig().WinMobileTopmostChecked)
                {
                    win.Show();
                }
                else
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(200);
                        DispatcherHelper.Invoke(() =>
                        {
                            win.Show();
                            info.ShowWindow.Focus();
                        });
                    });
                }
                RefreshAllowRun(false);
                // In sync mode the opened device is checked and becomes the main control target by
                // IP, so mirrored input is sent out from it.
                if (RuntimeData.SyncControl)
                {
                    info.IsChecked = true;
                    RuntimeData.MainControlIp = info.Ip;
                }
                if (this.GetUserConfig().MobileDoubleChecked)
                {
                    info.IsChecked = true;
                }
            });

            // Re-derives the header checkbox over the whole collection without running its
            // callback, then refreshes the Allow flags without republishing the group refresh.
            RowClickCommand = new RelayCommand<ElfInfo>(info =>
            {
                if (info == null) return;
                //刷新 UnCheckAllBoolean 状态
                SetProperty(() => UnCheckAll, RuntimeData.ElfInfos.All(x => x.IsChecked));
                RefreshAllowRun(false);
            });

            // LAN discovery. Refresh is disabled, and a busy overlay covers the listener call plus
            // a fixed 3-second wait, after which refresh is enabled again.
            RefreshCommand = new RelayCommand(async () =>
            {
                AllowRefresh = false;
                using (BusyFactory.Start("正在扫描局域网设备，稍等片刻"))
                {
                    await ElfFindServer.ListenerEifAsync();
                    await Task.Delay(3000);
                }
                AllowRefresh = true;
            });

            // RefreshConnect runs synchronously, so the busy overlay closes right after it. If any
            // reconnect was started, refresh stays disabled for 5 seconds on a background task; if
            // none was started, it is enabled at once.
            RefreshStatusCommand = new RelayCommand(() =>
            {
                using (BusyFactory.Start("执行中"))
                {
                    AllowRefresh = false;
                    //重连
                    if (RefreshConnect())
                    {
                        Task.Run(() =>
                        {
                            Thread.Sleep(5000);
                            //允许刷新
                            DispatcherHelper.Invoke(() => AllowRefresh = true);
                            RefreshAllowRun(false);
                        });
                    }
                    else
                    {
                        AllowRefresh = true;
                    }
                }
            });
            // Quick ARP scan. The same token source goes to both the scan and WinLoading.Run, and
            // refresh stays disabled until the await returns.
            SearchLanCommand = new RelayCommand(async () =>
            {
                AllowRefresh = false;
                var tokenSource = new CancellationTokenSource();
                await WinLoading.Run("正在进行快速扫描设备，稍等片刻", async () =>
                {
                    await ElfFindServer.ARPScan(tokenSource.Token);
                },tokenSource);
                AllowRefresh = true;
            });

            // Opens the IP scan window without blocking. Refresh stays disabled until that window
            // raises Closed.
            ScanCommand = new RelayCommand(() =>
            {
                var win = new WinIpScan();
                win.Closed += (s,e)=> 
                {
                    AllowRefresh = true;
                };
               
                AllowRefresh = false;
                win.Show();

            });
            // RunCommand and RunLockCommand share Run and differ only in the LockRunType passed to
            // each device.
            RunCommand = new RelayCommand(async () =>
            {
                await Run(LockRunType.None);
            });
            RunLockCommand = new RelayCommand(async () =>
            {
                await Run(LockRunType.LockKeep);
            });


            // Runs the last script on each checked, connected, free device in turn, with progress
            // text shown as i+1 of the total. Cancellation is checked after each device, so the
            // device in progress finishes. The finally block still unchecks the devices when
            // RunCancelChecked is set, even after a cancel.
            RunLastCommand = new RelayCommand(async () =>
            {
                var tokenSource = new CancellationTokenSource();
                using (var busy = BusyFactory.Start("执行中", tokenSource))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.LuaStatus == LuaStatus.Free && x.IsConnect).ToList();
                    try
                    {
                        for (int i = 0; i < elfInfos.Count; i++)
                        {
                            var elfInfo = elfInfos[i];
                            busy.SetText($"执行 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                            await elfInfo.RunLast();
                            tokenSource.Token.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        //任务取消 不处理
                    }
                    finally
                    {
                        if (this.GetUserConfig().RunCancelChecked)
                        {
                            foreach (var elfInfo in elfInfos)
                            {
                                elfInfo.IsChecked = false;
                            }
                        }
                    }

                }
            });


            // Stops scripts on checked, connected, running devices one at a time. Whether or not
            // it was cancelled, it then waits 1 second and re-reads the status of that same list
            // on a pool thread, so their Lua status reflects the stop.
            StopCommand = new RelayCommand(async () =>
            {
                var tokenSource = new CancellationTokenSource();
                using (var busy = BusyFactory.Start("执行中", tokenSource))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.LuaStatus == LuaStatus.Run && x.IsConnect).ToList();
                    try
                    {
                         foreach (var elfInfo in elfInfos)
                        {
                            await elfInfo.Control.StopLuaAsync(0, true, tokenSource.Token);
                            tokenSource.Token.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        //任务取消 不处理
                    }
                    await Task.Delay(1000);


                    await Task.Run(() => { RefreshStatus(elfInfos); });

                }
            });


            // Deletion needs only a check, not a connection. With nothing checked it returns
            // before the prompt. Each device is removed from the runtime list, from every custom
            // group's device config and from the provider. The flags are then refreshed and
            // RefreshGroupEvent is published so the group views update.
            DeleteCommand = new RelayCommand(() =>
            {
                var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                if (elfInfos.Count == 0) return;
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否删除设备?(共{elfInfos.Count}个)", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                foreach (var info in elfInfos)
                {
                    RuntimeData.ElfInfos.Remove(info);
                    foreach (var group in RuntimeData.GroupInfos.Where(x => x.Type == GroupType.Custom))
                    {
                        group.DelDeviceConfig(info);
                    }
                    ElfInfoProvider.Instance.Del(info);
                }
                RefreshAllowRun();
                this.GetEvent<RefreshGroupEvent>().Publish();
            });

            // After the dialog confirms, a Lua call is sent to each checked, connected device,
            // with the level formatted to one decimal, for example 0.46 → setBacklightLevel(0.5).
            LightLevelCommand = new RelayCommand(async () =>
            {
                var win = new WinLightLevel();
                if (win.ShowOwnerDialog() == true)
                {
                    using (var busy = BusyFactory.Start("执行中"))
                    {
                        var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                        for (int i = 0; i < elfInfos.Count; i++)
                        {
                            var elfInfo = elfInfos[i];
                            busy.SetText($"设定亮度 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                            await elfInfo.Control.RunLuaContentAsync($"setBacklightLevel({win.LightLevel:0.0})");
                        }
                    }
                }
            });

            // Same flow as the brightness command, sending setVolumeLevel with the chosen level
            // formatted to one decimal.
            VolumeLevelCommand = new RelayCommand(async () =>
            {
                var win = new WinVolumeLevel();
                if (win.ShowOwnerDialog() == true)
                {
                    using (var busy = BusyFactory.Start("执行中"))
                    {
                        var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                        for (int i = 0; i < elfInfos.Count; i++)
                        {
                            var elfInfo = elfInfos[i];
                            busy.SetText($"设定音量 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                            await elfInfo.Control.RunLuaContentAsync($"setVolumeLevel({win.VolumeLevel:0.0})");
                        }
                    }
                }
            });

            // WinTempScript.IsOpen keeps this to a single script window at a time.
            RunTempScriptCommand = new RelayCommand(() =>
            {
                if (WinTempScript.IsOpen) return;
                var win = new WinTempScript();
                win.Show();
            });

            // After confirmation, runs a Lua snippet on each checked, connected device that closes
            // every installed app reported as running.
            ClearAppCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否清空所有后台应用？(脚本也会停止)", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"清空后台应用 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.RunLuaContentAsync($"require \"TSLib\" tb = getInstalledApps(); for k,v in pairs(tb) do if appIsRunning(v) == 1 then closeApp(v);end end");
                    }
                }
            });

            // Switching views changes whether the render loop draws previews. Flags are refreshed
            // without republishing the group.
            ViewSwitchCommand = new RelayCommand(() =>
            {
                IsListView = !IsListView;
                RefreshAllowRun(false);
            });

            HomeCommand = new RelayCommand(async () =>
            {
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"执行指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.Home();
                    }
                }
            });

            // Opens the file manager for the first checked, connected device. AllowFileAdmin is
            // true only when exactly one such device exists.
            FileAdminCommand = new RelayCommand(() =>
            {
                var elfInfo = GroupWhere().FirstOrDefault(x => x.IsChecked && x.IsConnect);
                if (elfInfo != null)
                {
                    new WinFileManage(elfInfo).ShowOwnerDialog();
                }
            });

            // Passes a list built now, so the upload window works on the selection as it was at
            // click time.
            SendFileCommand = new RelayCommand(() =>
            {
                var win = new WinFileUpload(GroupWhere(x => x.IsChecked && x.IsConnect).ToList());
                win.ShowOwnerDialog();
            });
            SendBigFileCommand = new RelayCommand(() =>
            {
                // Passes a delegate rather than a list, so the device list is rebuilt each time
                // WinBigFileUpload invokes it and follows the selection at that moment.
                WinBigFileUpload.Show(() => GroupWhere(x => x.IsChecked && x.IsConnect).ToList());
            });
            InstallIPACommand = new RelayCommand(() =>
            {
                var win = new WinInstallIPA(GroupWhere(x => x.IsChecked && x.IsConnect).ToList());
                win.ShowOwnerDialog();
            });

            InstallDEBCommand = new RelayCommand(() =>
            {
                var win = new WinInstallDEB(GroupWhere(x => x.IsChecked && x.IsConnect).ToList());
                win.ShowOwnerDialog();
            });

            UnInstallDEBCommand = new RelayCommand(() =>
            {
                var win = new WinUnInstallDEB(GroupWhere(x => x.IsChecked && x.IsConnect).ToList());
                win.ShowOwnerDialog();
            });
            // Runs in three phases: send logout to every device, count down 15 seconds, then press
            // Home twice on each device with 1 second between presses. With 3 devices, that adds
            // about 15 s plus 3 s of fixed delays on top of the command times.
            LogoutCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否注销设备？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"注销指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.Logout();
                    }

                    for (int i = 1; i <= 15; i++)
                    {
                        busy.SetText($"等待完成注销{i}s");
                        await Task.Delay(1000);
                    }
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"执行Home指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.Home();
                        await Task.Delay(1000);
                        await elfInfo.Control.Home();
                    }
                }
            });
            // After confirmation, sends each device a Lua snippet that restarts SpringBoard and
            // loops once a second until the device reports locked, then presses home and unlocks.
            RepairControlCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否确认修复投屏控制？(该操作将会注销设备)", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"修复投屏控制 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.RunLuaContentAsync("os.execute(\"killall -9 SpringBoard\"); while true do mSleep(1000);if deviceIsLock() == 1 then pressHomeKey(0);pressHomeKey(1);unlockDevice(); break end end");
                    }
                }
            });
            // Reboot, repair and clear-file below share one pattern: confirm, then await the
            // command on each checked, connected device in turn, with i+1/total progress text.
            RebootCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否重启设备？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"重启指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.Reboot();
                    }
                }
            });

            RepairCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, $"是否修复选中设备配置文件？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"修复指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.Repair();
                    }
                }
            });
            ClearFileCommand = new RelayCommand(async () =>
            {
                if (ZMessageBox.Show(Application.Current.MainWindow, "是否清空选中设备触动相关全部文件？请考虑清楚后执行", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                using (var busy = BusyFactory.Start("执行中"))
                {
                    var elfInfos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        busy.SetText($"清空指令 {i + 1}/{elfInfos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                        await elfInfo.Control.ClearFile();
                    }
                }
            });

            // Renaming needs exactly one checked and connected device, so First cannot throw here.
            UpdateDevNameCommand = new RelayCommand(() =>
            {
                if (GroupCount(x => x.IsChecked && x.IsConnect) == 1)
                {
                    new WinDevName(GroupWhere().First(x => x.IsConnect && x.IsChecked)).ShowOwnerDialog();
                }
            });
            // Alias editing needs exactly one checked device, connected or not.
            UpdateDevAliasCommand = new RelayCommand(() =>
            {
                if (GroupCount(x => x.IsChecked) == 1)
                {
                    new WinDevAlias(GroupWhere().First(x => x.IsChecked)).ShowOwnerDialog();
                }
            });
            // Copies DevName into DevAlias for each checked device and saves it. Devices with a
            // blank name keep their alias.
            SyncDevAliasCommand = new RelayCommand(() =>
            {
                if (GroupCount(x => x.IsChecked) > 0)
                {
                    if (ZMessageBox.Show(Application.Current.MainWindow, "是否将选中设备名称同步赋值予设备别名?", hintMessage: "提示", buttons: MessageBoxButton.YesNo, type: EnumPromptType.Warming) != MessageBoxResult.Yes) return;
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    foreach (var item in elfInfos)
                    {
                        if (!string.IsNullOrWhiteSpace(item.DevName))
                        {
                            item.DevAlias = item.DevName;
                            ElfInfoProvider.Instance.Update(item);
                        }
                    }
                }
            });

            // Checks every visible device and sets the header checkbox through SetProperty, so its
            // own loop does not run again.
            AllSelectedCommand = new RelayCommand(() =>
            {
                foreach (var item in GroupWhere())
                {
                    item.IsChecked = true;
                }
                SetProperty(() => UnCheckAll, true);
                RefreshAllowRun(false);
            });

            // Flips each visible device's check, then re-derives the header checkbox from the
            // whole collection.
            InvertSelectedCommand = new RelayCommand(() =>
            {
                foreach (var item in GroupWhere())
                {
                    item.IsChecked = !item.IsChecked;
                }
                SetProperty(() => UnCheckAll, RuntimeData.ElfInfos.All(x => x.IsChecked));
                RefreshAllowRun(false);
            });

            // Edits script configuration for checked devices whose group script has UI content.
            DevElfConfigCommand = new RelayCommand(() =>
            {
                var elfInfos = GroupWhere(x => x.IsChecked && x.Group?.Script?.UIContent != null).ToList();
                if (elfInfos.Count > 0)
                {
                    // The device whose config seeds the editor is the first in elfInfos by
                    // default. If any id in RuntimeData.SelectedElfIds belongs to the list, the
                    // earliest such id wins. Example: elfInfos [A, B, C] with SelectedElfIds [X,
                    // C, B] picks C.
                    var firstInfo = elfInfos[0];
                    foreach (var id in RuntimeData.SelectedElfIds)
                    {
                        if (elfInfos.Any(x => x.Id == id))
                        {
                            firstInfo = elfInfos.First(x => x.Id == id);
                            break;
                        }
                    }
                    var uiContent = firstInfo.Group.Script.UIContent;
                    // The device's own config takes precedence, and the group config is the
                    // fallback. This can be null, which rules out the differential path below.
                    var config = firstInfo.Config ?? firstInfo.Group?.Config;

                    // The third argument tells the editor whether more than one device is
                    // affected. The first callback saves the edited data, the second clears the
                    // saved configs.
                    ElfConfigServer.ShowConfigUI(firstInfo.Group?.Script.UIContent, config, elfInfos.Count > 1, async d =>
                    {
                        var changedGroups = new List<GroupInfo>();
                        // A null result or null data saves nothing.
                        if (d?.Data != null)
                        {
                            //差异化更新
                            if (userConfig.ConfigModifyIndex == 1 && elfInfos.Count > 1 && config != null)
                            {
                                var diffDictionary = new Dictionary<string, object>();
                                object zkRuntime = null;
                                var builder = new System.Text.StringBuilder();
                                builder.AppendLine("差异化更新：");
                                foreach (var item in d.Data)
                                {
                                    // The _ZKRUNTIME_ entry is kept out of the diff. It is written
                                    // to every device that receives an update, with null turned
                                    // into an empty string.
                                    if (item.Key == "_ZKRUNTIME_")
                                    {
                                        zkRuntime = item.Value ?? "";
                                    }
                                    else if (config.ContainsKey(item.Key))
                                    {
                                        // A null seed value is replaced by an empty string in the
                                        // config itself, so the ToString comparison below cannot
                                        // fail on null.
                                        if (config[item.Key] == null)
                                        {
                                            config[item.Key] = "";
                                        }
                                        if (config[item.Key].ToString() != item.Value?.ToString())
                                        {
                                            diffDictionary.Add(item.Key, item.Value ?? "");
                                            builder.AppendLine($"{item.Key} = {item.Value}");
                                        }
                                    }
                                    else
                                    {
                                        diffDictionary.Add(item.Key, item.Value ?? "");
                                        builder.AppendLine($"{item.Key} = {item.Value}");
                                    }
                                }
                                // No differing key means an early return: no device, group or file
                                // is touched.
                                if (diffDictionary.Count == 0)
                                {
                                    Console.WriteLine("差异化更新：没有发生任何变化");
                                    return;
                                }
                              
                                builder.AppendLine("生效设备：");
                                foreach (var elfInfo in elfInfos)
                                {
                                    bool isUpdate = false;
                                    foreach (var pair in diffDictionary)
                                    {
                                        // A device with no config takes the whole edited
                                        // dictionary and skips the per-key comparison.
                                        if (elfInfo.Config == null)
                                        {
                                            elfInfo.Config = d.Data;
                                            isUpdate = true;
                                            break;
                                        }
                                        if (!elfInfo.Config.ContainsKey(pair.Key)|| elfInfo.Config[pair.Key] != pair.Value)
                                        {
                                            isUpdate = true;
                                            elfInfo.Config[pair.Key] = pair.Value;
                                        }
                                    }
                                    // Only devices that actually changed get the runtime entry,
                                    // the UI content hash, persistence, the group copy and, when
                                    // running with sync requested, two uploads: the full config
                                    // first, then the specialty config under its id.
                                    if (isUpdate)
                                    {
                                        elfInfo.Config["_ZKRUNTIME_"] = zkRuntime;
                                        // Records the hash of the UI content this config was
                                        // edited against.
                                        elfInfo.ConfigHashCode = uiContent.GetHashCode();
                                        ElfInfoProvider.Instance.Update(elfInfo);
                                        builder.Append((elfInfo.DevAlias ?? elfInfo.DevName) + "；");
                                        if (elfInfo.Group != null)
                                        {
                                            elfInfo.Group.SetDeviceConfig(elfInfo);
                                            if (!changedGroups.Contains(elfInfo.Group))
                                            {
                                                changedGroups.Add(elfInfo.Group);
                                            }
                                        }
                                        if (elfInfo.IsConnect && elfInfo.LuaStatus == LuaStatus.Run && d.IsSync)
                                        {
                                            await elfInfo.Control.UploadConfigFile(elfInfo.Config);
                                            await elfInfo.Control.UploadConfigFile(d.SpecialtyConfig, d.SpecialtyId);
                                        }
                                    }
                                }
                                Console.WriteLine(builder.ToString());

                            }
                            else
                            {
                                // Non-differential path: every selected device gets the same
                                // edited dictionary instance, is saved and, if running with sync
                                // requested, has both config files uploaded.
                                foreach (var elfInfo in elfInfos)
                                {
                                    elfInfo.Config = d.Data;
                                    elfInfo.ConfigHashCode = uiContent.GetHashCode();
                                    ElfInfoProvider.Instance.Update(elfInfo);
                                    if (elfInfo.Group != null)
                                    {
                                        elfInfo.Group.SetDeviceConfig(elfInfo);
                                        if (!changedGroups.Contains(elfInfo.Group))
                                        {
                                            changedGroups.Add(elfInfo.Group);
                                        }
                                    }
                                    if (elfInfo.IsConnect && elfInfo.LuaStatus == LuaStatus.Run && d.IsSync)
                                    {
                                        await elfInfo.Control.UploadConfigFile(elfInfo.Config);
                                        await elfInfo.Control.UploadConfigFile(d.SpecialtyConfig, d.SpecialtyId);
                                    }
                                }
                            }
                            // Each affected group is saved once, after all devices have been
                            // handled.
                            foreach (var groupInfo in changedGroups)
                            {
                                GroupProvider.Instance.Update(groupInfo);
                            }
                        }
                    }, () =>
                    {
                        // Reset callback: clears each device's config and hash, saves it, removes
                        // it from its group's device config and saves the group. A group shared by
                        // several devices is saved once per device.
                        foreach (var info in elfInfos)
                        {
                            info.Config = null;
                            info.ConfigHashCode = 0;
                            ElfInfoProvider.Instance.Update(info);
                            if (info.Group != null)
                            {
                                info.Group.DelDeviceConfig(info);
                                GroupProvider.Instance.Update(info.Group);
                            }
                        }
                    });
                }
            });

            TimerCommand = new RelayCommand(() =>
            {
                WinTimerTask winTimerTask = new WinTimerTask();
                winTimerTask.ShowOwnerDialog();
            });

            // The error payload is matched to a device by IP. A second tuple value above 8 marks
            // the device disconnected with Error status; any smaller value only marks a timeout,
            // so 9 → Error and 8 → Timeout.
            this.GetEvent<ElfApiErrorEvent>().Subscribe((error) =>
            {
                var info = RuntimeData.ElfInfos.FirstOrDefault(x => x.Ip == error.Item1);
                if (info != null)
                {
                    if (error.Item2 > 8)
                    {
                        info.IsConnect = false;
                        info.LuaStatus = LuaStatus.Error;
                    }
                    else
                    {
                        info.LuaStatus = LuaStatus.Timeout;
                    }
                }
            }, ThreadOption.UIThread);

            // External requests to show a device go through the same double-click path, so they
            // get the same limits and sync handling.
            this.GetEvent<ShowWinElfInfoEvent>().Subscribe((info) =>
            {
                RowDoubleClickCommand.Execute(info);
            });

            this.GetEvent<RotateEvent>().Subscribe(d =>
            {
                ScreenDirection = (int)d;
            });
            // The filter change republishes the group refresh only when the status actually
            // changed.
            this.GetEvent<StatusFilterEvent>().Subscribe(status =>
            {
                if (this.StatusFilter != status)
                {
                    this.StatusFilter = status;
                    this.GetEvent<RefreshGroupEvent>().Publish();
                }
            });
            AllowRefresh = true;
            // Group selection is handled on the UI thread, since RefreshGroupList re-filters the
            // bound view.
            this.GetEvent<SelectedGroupEvent>().Subscribe(RefreshGroupList, ThreadOption.UIThread);
            // Mirrors an input action from its source device to the other checked, connected
            // devices of the current soft type, skipping the source IP and devices in Error or
            // Denied state. It runs on a background thread, and each SyncSend is fired without
            // awaiting.
            this.GetEvent<SyncActionEvent>().Subscribe((action) =>
            {
                foreach (var item in GroupWhere(x => x.Ip != action.ip && x.IsConnect && x.IsChecked && x.LuaStatus != LuaStatus.Error && x.LuaStatus != LuaStatus.Denied && x.SoftType == RuntimeData.SoftType))
                {
                    item.Control.SyncSend(new EifInputDto { type = action.type, x = action.x, y = action.y, state = action.state, text = action.text });
                }
            }, ThreadOption.BackgroundThread);
            // Runs the received Lua text on each checked, connected device in turn. Cancellation
            // is checked after each device, so the current one finishes.
            this.GetEvent<RunTempScriptEvent>().Subscribe(async (c) =>
            {
                var tokenSource = new CancellationTokenSource();
                using (var busy = BusyFactory.Start("执行中", tokenSource))
                {
                    var infos = GroupWhere(x => x.IsChecked && x.IsConnect).ToList();
                    try
                    {
                        for (int i = 0; i < infos.Count; i++)
                        {
                            var elfInfo = infos[i];
                            busy.SetText($"执行代码 {i + 1}/{infos.Count} 设备名称：{elfInfo.DevAlias ?? elfInfo.DevName}");
                            await elfInfo.Control.RunLuaContentAsync(c);
                            tokenSource.Token.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        //任务取消 不处理
                    }
                }
            });
            // Changing the soft type changes which devices pass FilterElfInfo, so a group refresh
            // is published on the UI thread.
            this.GetEvent<SoftTypeChangedEvent>().Subscribe((type) =>
            {
                SoftType = type;
                this.GetEvent<RefreshGroupEvent>().Publish();
            }, ThreadOption.UIThread);

            // The menu is built before the loops start. The UDP listener is started last.
            InitContextMenu();
            RunRenderStatusTask();
            ElfUdpServer.StartListener();
        }

        /// <summary>
        /// Runs the selected free, connected, checked devices along one of two paths. If any of
        /// them has no group script, each device either runs its last script or runs its group
        /// script. If all have scripts, it may first confirm a missing config, then runs each group
        /// script with cancellation support and optional unchecking at the end.
        /// </summary>
        private async Task Run(LockRunType runType)
        {
            var tokenSource = new CancellationTokenSource();
            using (var busy = BusyFactory.Start("执行中", tokenSource))
            {
                var elfInfos = GroupWhere(x => x.IsChecked && x.LuaStatus == LuaStatus.Free && x.IsConnect).ToList();
                //当首次执行LUA脚本配置且设备的脚本是 未设置状态
                if (elfInfos.Any(x => x.Group?.Script == null))
                {
                    //首次询问
                    if (RuntimeData.IsInquiryRunLast)
                    {
                        // Ticking the reminder in the dialog sets IsInquiryRunLast to false, so
                        // the warning is skipped in later runs.
                        if (ZMessageBox.Show(Application.Current.MainWindow, "当前未设置脚本，点击确定将执行默认设定的脚本", "警告", MessageBoxButton.YesNo, EnumPromptType.Warming, isReminder => RuntimeData.IsInquiryRunLast = !isReminder) != MessageBoxResult.Yes) return;
                    }

                    for (int i = 0; i < elfInfos.Count; i++)
                    {
                        var elfInfo = elfInfos[i];
                        // For more than one device a progress bar shows i+1 of the total; for a
                        // single device only its alias or name is shown.
                        if (elfInfos.Count > 1)
                        {
                            busy.SetProgress("执行设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName), i + 1, 0, elfInfos.Count);
                        }
                        else
                        {
                            busy.SetText("执行设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName));
                        }

                        if (elfInfo.Group?.Script == null)
                        {
                            await elfInfo.RunLast();
                        }
                        else if (elfInfo.Group?.Script != null)
                        {
                            elfInfo.LuaVersion = elfInfo.Group.Script.Version;
                            await elfInfo.Run(runType, tokenSource.Token);
                        }
                        // A cancel ends the loop here; this branch has no catch for a thrown one.
                        if (tokenSource.Token.IsCancellationRequested) break;
                    }
                }
                else
                {
                    //如果 配置未保存且 提示
                    if (elfInfos.Any(x => x.Config == null) && elfInfos.Any(x => x.Group?.Config == null))
                    {
                        // The prompt fires when some device lacks its own config and some device's
                        // group lacks one too; these checks may match different devices. Ticking
                        // the reminder turns the prompt off for later runs.
                        if (RuntimeData.IsInquiryNotConfig)
                        {
                            if (ZMessageBox.Show(Application.Current.MainWindow, "未设置配置，是否继续？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warming, isReminder => RuntimeData.IsInquiryNotConfig = !isReminder) != MessageBoxResult.Yes) return;
                        }
                    }
                    try
                    {
                        for (int i = 0; i < elfInfos.Count; i++)
                        {
                            var elfInfo = elfInfos[i];
                            if (elfInfos.Count > 1)
                            {
                                busy.SetProgress("执行设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName), i + 1, 0, elfInfos.Count);
                            }
                            else
                            {
                                busy.SetText("执行设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName));
                            }
                            // Group and Script are non-null here: a null group or script would
                            // have sent the run into the first branch.
                            elfInfo.LuaVersion = elfInfo.Group.Script.Version;
                            await elfInfo.Run(runType, tokenSource.Token);
                            tokenSource.Token.ThrowIfCancellationRequested();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        //任务取消 不处理
                    }
                    finally
                    {
                        // Runs after success, cancellation or any other exception, unchecking the
                        // attempted devices when RunCancelChecked is set.
                        if (this.GetUserConfig().RunCancelChecked)
                        {
                            foreach (var elfInfo in elfInfos)
                            {
                                elfInfo.IsChecked = false;
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Debounces search: each change stamps the time and schedules a 500 ms continuation, and
        /// only a continuation that finds 500 ms of silence publishes the refresh. Example: changes
        /// at 0 ms and 300 ms; the first continuation at 500 ms sees 200 ms and skips, the second
        /// at 800 ms sees 500 ms and publishes. A null text schedules nothing.
        /// </summary>
        public void OnSearchText()
        {
            if (SearchText != null)
            {
                _searchTextTime = DateTime.Now;
                Task.Delay(500).ContinueWith(x =>
                {
                    if ((DateTime.Now - _searchTextTime).TotalMilliseconds >= 500)
                    {
                        this.GetEvent<RefreshGroupEvent>().Publish();
                        Console.WriteLine(SearchText);
                    }
                });
            }
        }

        /// <summary>
        /// 刷新允许执行设备
        /// </summary>
        private void RefreshAllowRun(bool isRefreshGroup = true)
        {
            // Marshalled to the dispatcher because the background status loops call it too. All
            // flags are derived from the same filtered set.
            DispatcherHelper.Invoke(() =>
            {
                AllowRun = GroupWhere().Any(x => x.IsChecked && x.LuaStatus == LuaStatus.Free && x.IsConnect);
                AllowStop = GroupWhere().Any(x => x.IsChecked && x.LuaStatus == LuaStatus.Run && x.IsConnect);
                SelectCount = GroupCount(x => x.IsChecked);
                AllowDelete = SelectCount > 0;
                // Config editing needs every checked device to share one group; a null group
                // counts as one key. Example: two devices in group G → allowed, one in G and one
                // in H → not.
                AllowDevElfConfig = SelectCount > 0 && GroupWhere(x => x.IsChecked).GroupBy(x => x.Group).Count() == 1;
                AllowLightLevel = AllowVolumeLevel = GroupCount(x => x.IsChecked && x.IsConnect) > 0;
                AllowFileAdmin = GroupCount(x => x.IsChecked && x.IsConnect) == 1;
                AllowSelectedOnce = GroupCount(x => x.IsChecked) == 1;
                RaisePropertiesChanged(new[] { nameof(AllowSyncControl) });
                RefreshStatusCount();
                // A status change can move devices in or out of the list only while a status
                // filter other than All is active, so the group refresh is republished only then,
                // and only when requested.
                if (isRefreshGroup && StatusFilter != DevStatus.All) this.GetEvent<RefreshGroupEvent>().Publish();
            });
        }

        /// <summary>
        /// Counts pass containStatus false, so each filter chip shows its total within the current
        /// search, group and soft type regardless of which status filter is selected.
        /// </summary>
        private void RefreshStatusCount()
        {
            foreach (var filter in StatusFilters)
            {
                switch (filter.Status)
                {
                    case DevStatus.All:
                        filter.Count = GroupCount(containStatus: false);
                        break;
                    case DevStatus.Connect:
                        filter.Count = GroupCount(x => x.IsConnect, false);
                        break;
                    case DevStatus.UnConnect:
                        filter.Count = GroupCount(x => x.IsConnect == false, false);
                        break;
                    case DevStatus.Free:
                        filter.Count = GroupCount(x => x.LuaStatus == LuaStatus.Free, false);
                        break;
                    case DevStatus.Run:
                        filter.Count = GroupCount(x => x.LuaStatus == LuaStatus.Run, false);
                        break;
                    case DevStatus.Error:
                        filter.Count = GroupCount(x => x.LuaStatus == LuaStatus.Error, false);
                        break;
                    case DevStatus.Timeout:
                        filter.Count = GroupCount(x => x.LuaStatus == LuaStatus.Timeout, false);
                        break;
                    case DevStatus.Denied:
                        filter.Count = GroupCount(x => x.LuaStatus == LuaStatus.Denied, false);
                        break;
                    case DevStatus.EmptyState:
                        filter.Count = GroupCount(x => string.IsNullOrEmpty(x.UserStatus), false);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps device count to parallel workers: up to 80 → 2, 81–149 → 3, 150–299 → 4, 300 and up
        /// → 5. Example: 120 devices → 3 workers.
        /// </summary>
        private int GetMaxDegreeOfParallelism(int count)
        {
            if (count <= 80)
            {
                return 2;
            }
            else if (count < 150)
            {
                return 3;
            }
            else if (count < 300)
            {
                return 4;
            }
            return 5;
        }
        /// <summary>
        /// Without a list, it refreshes visible devices (status filter ignored) whose last status
        /// check is at least 5 seconds old, plus every device with an open window, in parallel; a
        /// device can appear in both parts. With a list, each device is awaited in turn. Flags and
        /// counts are refreshed afterwards, and exceptions are written to the console.
        /// </summary>
        private async void RefreshStatus(List<ElfInfo> elfInfos = null)
        {
            if (DisplayElfInfos != null)
            {
                try
                {
                    if (elfInfos == null)
                    {
                        elfInfos = GroupWhere(null, false).Where(x => (DateTime.Now - x.Control.RefreshStateTime).TotalSeconds >= 5).ToList();
                        elfInfos.AddRange(RuntimeData.ElfInfos.Where(x => x.ShowWindow != null));
                        if (elfInfos.Count == 0)
                        {
                            return;
                        }
                        Parallel.ForEach(elfInfos, new ParallelOptions { MaxDegreeOfParallelism = GetMaxDegreeOfParallelism(elfInfos.Count) }, async (info, state) => await info.Control.GetStatus(info));
                    }
                    else
                    {
                        foreach (var info in elfInfos)
                        {
                            await info.Control.GetStatus(info);
                        }
                    }
                    RefreshAllowRun();
                }
                catch (Exception e) { Console.WriteLine(e); }
            }
        }

        private void RunRenderStatusTask()
        {
            // First loop: status polling every 3 seconds on a dedicated long-running thread, for
            // the life of the process.
            Task.Factory.StartNew(() =>
            {

                while (true)
                {
                    RefreshStatus();

                    Thread.Sleep(3000);
                }

            }, TaskCreationOptions.LongRunning);

            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    // Authorization retry runs only with a non-blank ApiKey and at most every 15
                    // seconds. It requests auth for the non-blank DeviceIds of denied devices
                    // whose ClientType is not 1, then applies the result to each of those devices,
                    // re-reads its status and saves it.
                    if (!String.IsNullOrWhiteSpace(this.GetUserConfig().ApiKey) && (_lastRefreshStatusTime == null || (DateTime.Now - _lastRefreshStatusTime.Value).TotalSeconds >= 15))
                    {
                        if (DisplayElfInfos != null && RuntimeData.ElfInfos.Any(x => x.LuaStatus == LuaStatus.Denied))
                        {
                            var denieds = RuntimeData.ElfInfos.Where(x => x.ClientType != 1 && x.LuaStatus == LuaStatus.Denied).ToList();
                            var auth = await ElfAuthServer.GetAuthAsync(this.GetUserConfig().ApiKey, denieds.Where(x => !string.IsNullOrWhiteSpace(x.DeviceId)).Select(x => x.DeviceId).ToArray());
                            if (auth != null)
                            {
                                foreach (var item in denieds)
                                {
                                    item.Auth = auth;
                                    item.Control.SetAuth(auth);
                                    await item.Control.GetStatus(item);
                                    ElfInfoProvider.Instance.Update(item);
                                }
                            }
                        }

                        _lastRefreshStatusTime = DateTime.Now;
                    }

                    //LAN状态渲染
                    if (!IsListView && GroupCount(x => x.IsConnect) > 0)
                    {
                        // Preview rendering runs only in the non-list view. It covers connected
                        // devices not in Error, Timeout or Denied state that either have no window
                        // open or are in sync mode. The loop then sleeps for the configured
                        // RenderSleep interval.
                        var elfInfos = GroupWhere(null).Where(x => (RuntimeData.SyncControl || x.ShowWindow == null) && (x.IsConnect && x.LuaStatus != LuaStatus.Error && x.LuaStatus != LuaStatus.Timeout) && x.LuaStatus != LuaStatus.Denied).ToList();
                        Parallel.ForEach(elfInfos, new ParallelOptions { MaxDegreeOfParallelism = GetMaxDegreeOfParallelism(elfInfos.Count) }, RenderElfInfo);
                    }
                    Thread.Sleep(this.GetUserConfig().RenderSleep);

                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Renders only devices that already have an image in ElfImageProvider; devices without one
        /// are skipped.
        /// </summary>
        private async void RenderElfInfo(ElfInfo elfInfo, ParallelLoopState loopState)
        {
            if (ElfImageProvider.TryGetElfImage(elfInfo, out var image))
            {
                await image.Render(0);
            }
        }

        /// <summary>
        /// Applies a selected group: its screen direction is copied and applied, the view is
        /// re-filtered for the new group, and flags are refreshed without republishing. A null
        /// group is ignored.
        /// </summary>
        private void RefreshGroupList(GroupInfo groupInfo)
        {
            if (groupInfo == null) return;
            CurrentGroupInfo = groupInfo;
            ScreenDirection = groupInfo.ScreenDirection;
            CurrentGroupInfo.ChangeScreenDirection((ScreenDirection)groupInfo.ScreenDirection);
            DisplayElfInfos.RefreshEx();
            RefreshAllowRun(false);
        }
        /// <summary>
        /// Starts CheckConnect for each visible disconnected device and returns true when at least
        /// one was started. The callback passed in sets IsConnect on the dispatcher.
        /// </summary>
        private bool RefreshConnect()
        {
            bool refresh = false;
            if (GroupCount(x => x.IsConnect == false) > 0)
            {
                foreach (var info in GroupWhere(x => x.IsConnect == false))
                {
                    refresh = true;
                    info.Control.CheckConnect(() =>
                    {
                        DispatcherHelper.Invoke(() => info.IsConnect = true);
                    });
                }
            }
            return refresh;
        }

        /// <summary>
        /// 关闭所有窗口
        /// </summary>
        private void CloseAllWindow()
        {
            try
            {
                // Closing a window runs its Closing handler, which clears ShowWindow and the
                // switch flag, so the flag is set before each close to keep sync mode on. Any
                // exception while closing is ignored.
                foreach (var item in RuntimeData.ElfInfos.Where(x => x.ShowWindow != null))
                {
                    _flagSwitchView = true;
                    item.ShowWindow.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 初始化投屏窗口右键菜单
        /// </summary>
        private void InitContextMenu()
        {
            // The Opened handler runs on every opening. Items tagged TouchElf or EasyClick are
            // shown only under the matching soft type, and tags containing "@" become headers with
            // the live count, for example "修改备注 @" with 3 selected → "修改备注 (选中3台)".
            ContextMenu = new ContextMenu();
            ContextMenu.Opened += (s, e) =>
            {
                foreach (MenuItem item in ContextMenu.Items)
                {
                    if (item.Tag != null)
                    {
                        string tag = item.Tag.ToString();
                        if (tag == "TouchElf")
                        {
                            item.Visibility = SoftType == SoftType.TouchElf ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (tag == "EasyClick")
                        {
                            item.Visibility = SoftType == SoftType.EasyClick ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if (tag.Contains("@"))
                        {
                            item.Header = item.Tag.ToString().Replace("@", $"(选中{SelectCount}台)");
                        }
                    }
                }
            };
            ContextMenu.Items.Add(new MenuItem
            {
                Tag = "修改备注 @",
                Command = new RelayCommand(() =>
                {
                    // For one device the dialog title uses its alias or name and is prefilled with
                    // its remark. For several it shows the count, such as "设置备注 - 3台", with empty
                    // text. The confirmed text is applied to every checked device and saved.
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    var title = $"设置备注 - ";
                    var nameOrCount = elfInfos.Count == 1 ? elfInfos[0].DevAlias ?? elfInfos[0].DevName : elfInfos.Count + "台";
                    var win = new WinSetContent(title + nameOrCount, elfInfos.Count == 1 ? elfInfos[0].Remark : "");
                    if (win.ShowOwnerDialog() == true)
                    {
                        foreach (var info in elfInfos)
                        {
                            info.Remark = win.TextContent;
                            ElfInfoProvider.Instance.Update(info);
                        }
                    }
                }, () => SelectCount > 0)
            });

            ContextMenu.Items.Add(new MenuItem
            {
                Tag = "网速测试 @",
                Command = new RelayCommand(async () =>
                {
                    // Pings the checked devices one after another on a pool thread, with a 3000 ms
                    // timeout each, storing the round-trip time as e.g. "12ms" or the timeout
                    // text.
                    if (_testNet) return;
                    _testNet = true;
                    await Task.Run(() =>
                    {
                        foreach (var info in GroupWhere(x => x.IsChecked).ToList())
                        {
                            Ping ping = new Ping();
                            var reply = ping.Send(info.Ip, 3000);
                            if (reply?.Status == IPStatus.Success)
                            {
                                info.Test = reply.RoundtripTime.ToString() + "ms";
                            }
                            else
                            {
                                info.Test = "超时";
                            }
                        }
                    });
                    _testNet = false;
                }, () => SelectCount > 0)
            });

            ContextMenu.Items.Add(new MenuItem
            {
                Tag = "复制设备号 @",
                Command = new RelayCommand(() =>
                {
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    // Device ids are copied one per line; the next item copies device names joined
                    // by commas instead.
                    var data = string.Join(Environment.NewLine, elfInfos.Select(x => x.DeviceId));
                    Clipboard.SetDataObject(data);
                }, () => SelectCount > 0)
            });

            ContextMenu.Items.Add(new MenuItem
            {
                Tag = "复制设备名 @",
                Command = new RelayCommand(() =>
                {
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    var data = string.Join(",", elfInfos.Select(x => x.DevName));
                    Clipboard.SetDataObject(data);
                }, () => SelectCount > 0)
            });

            ContextMenu.Items.Add(new MenuItem
            {
                Tag = "清空状态 @",
                Command = new RelayCommand(() =>
                {
                    // Empties UserStatus on the checked devices, which puts them under the
                    // EmptyState filter.
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    foreach (var item in elfInfos)
                    {
                        item.UserStatus = string.Empty;
                        ElfInfoProvider.Instance.Update(item);
                    }
                }, () => SelectCount > 0)
            });


            ContextMenu.Items.Add(new MenuItem
            {
                Header = "截图",
                Command = new RelayCommand(async () =>
                {
                    // Enabled only with exactly one checked device; the snapshot is also skipped
                    // if that device is disconnected.
                    var info = GroupWhere(x => x.IsChecked).FirstOrDefault();
                    if (info != null && info.IsConnect)
                    {
                        await ElfImageProvider.GetElfImage(info).Snapshot();
                    }
                }, () => SelectCount == 1)
            });

            ContextMenu.Items.Add(new MenuItem
            {
                Header = "加密脚本",
                Tag = "TouchElf",
                Command = new RelayCommand(async () =>
                {
                    // Needs a group script folder on the first checked device. Encrypted output
                    // goes to the folder chosen in the picker, and the result is shown in a
                    // message box.
                    var info = GroupWhere(x => x.IsChecked).FirstOrDefault();
                    if (info?.Group?.Script?.Folder != null)
                    {
                        var dialog = new CommonOpenFileDialog()
                        {
                            Title = "选择保存至文件夹",
                            Multiselect = false,
                            IsFolderPicker = true
                        };
                        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            var ok = await info.Control.EncryptScript(info.Group.Script.Folder, dialog.FileName);
                            ZMessageBox.Show(ok ? "加密完成" : "加密发送错误", type: ok ? EnumPromptType.Info : EnumPromptType.Warming);
                        }
                    }
                }, () => SelectCount == 1 && SoftType == SoftType.TouchElf)
            });
            ContextMenu.Items.Add(new MenuItem
            {
                Header = "开启自动化(首次10s左右)",
                Tag = "EasyClick",
                Command = new RelayCommand(async () =>
                {
                    // Starts the automation environment only on connected devices whose server is
                    // not already open, one at a time.
                    var elfInfos = GroupWhere(x => x.IsChecked).ToList();
                    foreach (var info in elfInfos.Where(x => x.IsConnect && !x.IsOpenServer))
                    {
                         await info.Control.StartAutoEnv();
                    }
                }, () => SelectCount > 0 && SoftType == SoftType.EasyClick)
            });
        }

        #region 辅助方法
        /// <summary>
        /// Returns a lazy query, so each enumeration re-filters against the current collection and
        /// filter state. Callers that mutate while iterating, or need a stable set, call ToList
        /// first. With containStatus false the status filter is skipped.
        /// </summary>
        private IEnumerable<ElfInfo> GroupWhere(Func<ElfInfo, bool> predicate = null, bool containStatus = true)
        {
            if (predicate == null)
            {
                return RuntimeData.ElfInfos.Where(x => FilterElfInfo(x, containStatus));
            }
            else
                return RuntimeData.ElfInfos.Where(x => FilterElfInfo(x, containStatus)).Where(predicate);
        }

        private int GroupCount(Func<ElfInfo, bool> predicate, bool containStatus = true)
        {
            return GroupWhere(predicate, containStatus).Count();
        }

        private int GroupCount(bool containStatus = true)
        {
            return GroupWhere(null, containStatus).Count();
        }

        /// <summary>
        /// A device must match the current soft type and must not be in a group marked invisible; a
        /// device without a group passes that check.
        /// </summary>
        private bool FilterElfInfo(ElfInfo elfInfo, bool containStatus = true)
        {
            if (elfInfo.SoftType != SoftType || elfInfo.Group?.IsVisible == false) return false;
            //关键字 文本搜索 
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                if (elfInfo.DevAlias != null)
                {
                    // Search matches by case-sensitive substring: a device passes if its alias or
                    // its name contains the text. Example: text "05" matches alias "A-05".
                    if (!elfInfo.DevAlias.Contains(SearchText) && elfInfo.DevName != null && !elfInfo.DevName.Contains(SearchText))
                    {
                        return false;
                    }
                }
                else
                {
                    if (elfInfo.DevName != null && !elfInfo.DevName.Contains(SearchText))
                    {
                        return false;
                    }
                }
            }

            //分组搜索
            if (CurrentGroupInfo != null)
            {
                // The system group "未分组设备" shows only devices without a GroupId. A custom group
                // shows only its own members, and other system groups add no group condition.
                if (CurrentGroupInfo.Type == GroupType.System && CurrentGroupInfo.Name == "未分组设备")
                {
                    if (elfInfo.GroupId != null)
                    {
                        return false;
                    }
                }
                if (CurrentGroupInfo.Type == GroupType.Custom && elfInfo.GroupId != CurrentGroupInfo.Id)
                {
                    return false;
                }
            }
            //　Status搜索
            if (containStatus)
            {
                // Status filtering mirrors RefreshStatusCount: Connect and UnConnect test
                // IsConnect, EmptyState tests UserStatus, and the other cases compare LuaStatus.
                switch (StatusFilter)
                {
                    case DevStatus.All:
                        break;
                    case DevStatus.Connect:
                        if (!elfInfo.IsConnect) return false;
                        break;
                    case DevStatus.UnConnect:
                        if (elfInfo.IsConnect) return false;
                        break;
                    case DevStatus.Free:
                        if (elfInfo.LuaStatus != LuaStatus.Free) return false;
                        break;
                    case DevStatus.Run:
                        if (elfInfo.LuaStatus != LuaStatus.Run) return false;
                        break;
                    case DevStatus.Error:
                        if (elfInfo.LuaStatus != LuaStatus.Error) return false;
                        break;
                    case DevStatus.Timeout:
                        if (elfInfo.LuaStatus != LuaStatus.Timeout) return false;
                        break;
                    case DevStatus.Denied:
                        if (elfInfo.LuaStatus != LuaStatus.Denied) return false;
                        break;
                    case DevStatus.EmptyState:
                        if (!string.IsNullOrEmpty(elfInfo.UserStatus)) return false;
                        break;
                }
            }
            return true;
        }
        #endregion
    }
}
