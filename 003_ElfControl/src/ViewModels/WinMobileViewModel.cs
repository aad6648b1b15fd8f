/*
 * Drives one device window around an ElfImage: it takes the device's ElfInfo and control, builds a
 * right-click menu, and exposes commands for home, multitask, run, stop, snapshot, text input and
 * config. The menu holds saved action recordings, temporary Lua scripts and loaded YOLO models.
 * Recording is started from the menu by setting the flag on both this view model and the control.
 * FinishRecordCommand clears both flags, collects the recorded actions, and rebuilds the menu once
 * they are saved under a name. Run commands check for a script and a config, with optional
 * prompts, then wait before asking the image to refresh its status.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using GalvaTro.Wpf.Util.Windows;
using ElfControl.Controls;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Servers.Interfaces;
using ElfControl.Views;
using Prism.Events;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZdfFlatUI;

namespace ElfControl.ViewModels;

public class WinMobileViewModel : ViewModelBase
{
    private readonly IAPIElfControl _control;
    private readonly ElfImage _elfImage;
    public WinMobileViewModel(ElfImage elfImage)
    {
        _elfImage = elfImage;
        ElfInfo = elfImage.Arg.ElfInfo;
        // The control is taken as non-null here and is used by recording, stop and the menu script
        // commands.
        _control = ElfInfo.Control!;
        CreateMenu();
        SoftType = RuntimeData.SoftType;

        // The naming dialog opens only when one or more actions were recorded, and the menu is
        // rebuilt only when that dialog returns true, so the new action then appears.
        FinishRecordCommand = new RelayCommand(() =>
        {
            _control.IsRecording = false;
            IsRecording = false;
            var list = _control.GenerateScriptActions();
            if (list?.Count > 0)
            {
                if (WindowEx.ShowOwnerDialog(new WinActionName(list))==true)
                {
                    CreateMenu();
                }
            }
        });
        // AllowClick returns true, so these commands are enabled purely by the connection state.
        GoHomeCommand = new RelayCommand(_elfImage.GoHome, () => ElfInfo?.IsConnect == true && AllowClick());
        GoMultitaskCommand = new RelayCommand(_elfImage.GoMultitask, () => ElfInfo?.IsConnect == true && AllowClick());
        GoRunCommand = new RelayCommand(async () => { await Run(LockRunType.None); });
        // Locked run is only enabled while the device reports LuaStatus.Free.
        GoRunLockCommand = new RelayCommand(async () => { await Run(LockRunType.LockKeep); }, () => ElfInfo?.LuaStatus == LuaStatus.Free);

        GoRunLastCommand = new RelayCommand(async () =>
        {
            IsBusy = true;
            // Runs the device's previously run script without the script and config checks done in
            // Run.
            await ElfInfo.RunLast();
            IsBusy = false;
        });

        GoStopCommand = new RelayCommand(async () =>
        {
            IsBusy = true;
            await _control.StopLuaAsync();
            // The status refresh is requested right after the stop call completes, with 1000
            // passed through to RefreshStatus.
            _elfImage.RefreshStatus(1000);
            IsBusy = false;
        });

        GoSnapshotCommand = new RelayCommand(async () =>
        {
            IsBusy = true;
            try
            {
                await _elfImage.Snapshot();
            }
            finally
            {
                IsBusy = false;
            }
        }, () => ElfInfo?.IsConnect == true);

        // Showing the input panel and hiding it in CancelSendTextCommand both announce the change
        // through WinMobileInputChangedEvent, true on show and false on cancel.
        GoInputCommand = new RelayCommand(() =>
        {
            DisplayInput = true;
            this.GetEvent<WinMobileInputChangedEvent>().Publish(true);
        }, () => ElfInfo?.IsConnect == true && AllowClick());
        SendTextCommand = new RelayCommand(() =>
        {
            // Empty or whitespace-only text is not sent to the device.
            if (!string.IsNullOrWhiteSpace(InputText))
            {
                _elfImage.Input(InputText!);
            }
        }, () => ElfInfo?.IsConnect == true && AllowClick());
        CancelSendTextCommand = new RelayCommand(() =>
        {
            this.GetEvent<WinMobileInputChangedEvent>().Publish(false);
            DisplayInput = false;
            // Cancel also clears the typed text, so reopening the panel starts empty.
            InputText = "";
        }, () => ElfInfo?.IsConnect == true);

        GoConfigCommand = new RelayCommand(() =>
        {
            // Opens the device's own config.
            ElfInfo.OwnConfig();
        }, () => ElfInfo?.IsConnect == true);
    }

    /// <summary>
    /// 软件类，根据软件类型替换不同右键菜单
    /// </summary>
    public SoftType SoftType
    {
        get => GetProperty(() => SoftType);
        set => SetProperty(() => SoftType, value);
    }

    /// <summary>
    /// 右键菜单
    /// </summary>
    public ContextMenu ContextMenu
    {
        get => GetProperty(() => ContextMenu);
        set => SetProperty(() => ContextMenu, value);
    }

    public ElfInfo ElfInfo
    {
        get => GetProperty(() => ElfInfo);
        set => SetProperty(() => ElfInfo, value);
    }

    public bool IsRecording
    {
        get => GetProperty(() => IsRecording);
        set => SetProperty(() => IsRecording, value);
    }

    public bool DisplayInput
    {
        get => GetProperty(() => DisplayInput);
        set => SetProperty(() => DisplayInput, value);
    }

    public bool DisplayAI
    {
        get => GetProperty(() => DisplayAI);
        set => SetProperty(() => DisplayAI, value);
    }

    /// <summary>
    ///  用于录制短信
    /// </summary>
    public string? InputText
    {
        get => GetProperty(() => InputText);
        set => SetProperty(() => InputText, value);
    }

    public RelayCommand GoHomeCommand { get; set; }
    public RelayCommand GoMultitaskCommand { get; set; }
    public RelayCommand GoRunCommand { get; set; }
    public RelayCommand GoRunLastCommand { get; set; }
    public RelayCommand GoRunLockCommand { get; set; }
    public RelayCommand GoStopCommand { get; set; }
    public RelayCommand GoSnapshotCommand { get; set; }
    public RelayCommand GoInputCommand { get; set; }
    /// <summary>
    /// 用于录制
    /// </summary>
    public RelayCommand SendTextCommand { get; set; }
    public RelayCommand CancelSendTextCommand { get; set; }

    /// <summary>
    /// 完成录制
    /// </summary>
    public RelayCommand FinishRecordCommand { get; set; }
    public RelayCommand GoConfigCommand { get; set; }

    private async Task Run(LockRunType runType)
    {
        // With no script on the device's group, the last script is run instead. The confirmation
        // appears only while IsInquiryRunLast is true, any answer but Yes aborts, and ticking the
        // checkbox turns the prompt off for later runs.
        var script = ElfInfo.Group?.Script;
        if (script == null)
        {
            // 用于单机模式
            if (RuntimeData.IsInquiryRunLast && ZMessageBox.Show(Application.Current.MainWindow, "当前未设置脚本，点击确定将执行默认设定的脚本", "警告", MessageBoxButton.YesNo, EnumPromptType.Warning, ischeck: isReminder => RuntimeData.IsInquiryRunLast = !isReminder) != MessageBoxResult.Yes) return;
            await ElfInfo.RunLast();
            return;
        }

        // The missing-config prompt appears only when both the group config and the device config
        // are null, and it can be silenced the same way.
        if (ElfInfo.Group.Config == null && ElfInfo.Config == null)
        {
            if (RuntimeData.IsInquiryNotConfig && ZMessageBox.Show(Application.Current.MainWindow, "未设置配置，是否继续？", "提示", MessageBoxButton.YesNo, EnumPromptType.Warning, ischeck: isReminder => RuntimeData.IsInquiryNotConfig = !isReminder) != MessageBoxResult.Yes) return;
        }

        IsBusy = true;
        // The device's LuaVersion is set from the group script before the run starts.
        ElfInfo.LuaVersion = script.Version;

        await ElfInfo.Run(runType);

        // The delay before the status refresh is 2000 ms for TouchSprite and 500 ms for the
        // others.
        if (SoftType == SoftType.TouchSprite)
        {
            await Task.Delay(2000);
        }
        else
        {
            await Task.Delay(500);
        }
        _elfImage.RefreshStatus();
        IsBusy = false;
    }

    private bool AllowClick()
    {
        return true;
    }

    /// <summary>
    /// The EasyClick branch does nothing, so ContextMenu keeps whatever it held before, which stays
    /// null if it was never built. Otherwise the existing menu is reused and cleared, so repeated
    /// calls rebuild it without duplicate items.
    /// </summary>
    private void CreateMenu()
    {
        if (RuntimeData.SoftType == SoftType.EasyClick)
        {

        }
        else
        {
            // 初始化右键菜单
            ContextMenu ??= new ContextMenu();

            ContextMenu.Items.Clear();

            if (RuntimeData.SoftType == SoftType.TouchSprite)
            {
                // Saved actions are listed oldest first by DateTime. On click the action is looked
                // up again by Name, so the stored actions are read at run time. These items are
                // disabled while recording.
                foreach (var actions in SingleInstance<Providers.ScriptActionProvider>.Instance.FindAll().OrderBy(x => x.DateTime))
                {

                    ContextMenu.Items.Add(new MenuItem
                    {
                        Header = actions.Name,
                        Foreground = new SolidColorBrush(Colors.Green),
                        Command = new RelayCommand(async () =>
                        {
                            await _control.RunScriptActions(SingleInstance<Providers.ScriptActionProvider>.Instance.FindOne(x => x.Name == actions.Name)!.Actions, _elfImage.ScreenDirection);
                        }, () => !IsRecording)
                    });
                }

                // Recording cannot start during synchronized control or while an AI model is
                // displayed.
                ContextMenu.Items.Add(new MenuItem
                {
                    Header = "开始录制动作",
                    Foreground = new SolidColorBrush(Colors.Red),
                    Command = new RelayCommand(() =>
                    {
                        IsRecording = true;
                        _control.IsRecording = true;
                    }, () => !RuntimeData.SyncControl && !DisplayAI)
                });

                // Items.Count counts every top-level item, including the submenus added later.
                // With no saved actions the menu holds just the start and manage items, which is
                // 2, so a third top-level item is needed for enablement. The menu is rebuilt after
                // the dialog closes to reflect any edits.
                ContextMenu.Items.Add(new MenuItem
                {
                    Header = "录制管理",
                    Command = new RelayCommand(() =>
                    {

                        WindowEx.ShowOwnerDialog(new WinActionManage());

                        CreateMenu();
                    }, () => ContextMenu.Items.Count > 2 && !RuntimeData.SyncControl && !DisplayAI)
                });
            }

            // 点击精灵协议
            if (RuntimeData.SoftType != SoftType.EasyClick)
            {
                // Temporary scripts, oldest first, go under one submenu that is added only when at
                // least one exists. Its IsEnabled takes the SyncControl value at build time.
                var list = SingleInstance<Providers.TempScriptProvider>.Instance.FindAll().OrderBy(x => x.DateTime).ToList();
                if (list.Count > 0)
                {
                    var menuItem = new MenuItem
                    {
                        Header = "小程序",
                        IsEnabled = !RuntimeData.SyncControl
                    };
                    foreach (var tempScript in list)
                    {
                        menuItem.Items.Add(new MenuItem
                        {
                            Header = tempScript.Name,
                            Command = new RelayCommand(async () =>
                            {
                                // Runs the script's stored text as Lua content on this device.
                                await _control.RunLuaContentAsync(tempScript.Content);
                            }, () => !RuntimeData.SyncControl)
                        });
                    }

                    ContextMenu.Items.Add(menuItem);
                }
            }

            // 关联AI
            if (RuntimeData.AIYOLOs.Any(x => x.IsLoaded && x.Type == AIType.YOLO))
            {
                var menuItem = new MenuItem
                {
                    Header = "YOLO监测",
                    IsEnabled = !RuntimeData.SyncControl
                };
                foreach (var ai in RuntimeData.AIYOLOs.Where(x => x.IsLoaded && x.Type == AIType.YOLO))
                {
                    menuItem.Items.Add(new MenuItem
                    {
                        Header = ai.Name,
                        Command = new RelayCommand(() =>
                        {
                            _elfImage.AI = ai;
                            DisplayAI = true;
                        }, () => !RuntimeData.SyncControl)
                    });
                }

                ContextMenu.Items.Add(menuItem);
            }
        }
    }
}
