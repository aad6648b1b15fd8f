/*
 * Backs the settings screen: each persisted property mirrors one field of the object returned by
 * GetUserConfig, and its setter passes a saveHandler that copies the new value back into it. The
 * constructor first fixes up the screenshot folder, then copies every stored value in by calling
 * SetProperty directly, and only then builds the commands. The commands test a serial HID board
 * connection, pick a calibration profile and a screenshot folder, and back up or restore the
 * configuration through BackupConfigHelper. A restore ends by launching a new instance and
 * shutting this one down. SoftType is not persisted; it follows RuntimeData and
 * SoftTypeChangedEvent.
 */
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Servers;
using ElfControl.Servers.EasyClick;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ElfControl.ViewModels
{
    public class UCSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Has no saveHandler. It is seeded from RuntimeData.SoftType in the constructor and later
        /// changed only by SoftTypeChangedEvent.
        /// </summary>
        public SoftType SoftType
        {
            get { return GetProperty(() => SoftType); }
            set { SetProperty(() => SoftType, value); }
        }

        /// <summary>
        /// Each persisted property passes a saveHandler that writes the value into the
        /// GetUserConfig object, so a change made in the UI reaches the stored settings.
        /// </summary>
        public int ImageQuality
        {
            get { return GetProperty(() => ImageQuality); }
            set { SetProperty(() => ImageQuality, value, saveHandler: () => this.GetUserConfig().ImageQuality = ImageQuality); }
        }

        public bool MemoryWinLocation
        {
            get { return GetProperty(() => MemoryWinLocation); }
            set { SetProperty(() => MemoryWinLocation, value, saveHandler: () => this.GetUserConfig().MemoryWinLocation = MemoryWinLocation); }
        }

        public bool IsAutoBackup
        {
            get { return GetProperty(() => IsAutoBackup); }
            set { SetProperty(() => IsAutoBackup, value, saveHandler: () => this.GetUserConfig().IsAutoBackup = IsAutoBackup); }
        }

        public bool RunCancelChecked
        {
            get { return GetProperty(() => RunCancelChecked); }
            set { SetProperty(() => RunCancelChecked, value, saveHandler: () => this.GetUserConfig().RunCancelChecked = RunCancelChecked); }
        }

        public bool WinMobileTopmostChecked
        {
            get { return GetProperty(() => WinMobileTopmostChecked); }
            set
            {
                SetProperty(() => WinMobileTopmostChecked, value,
                    saveHandler: () => this.GetUserConfig().WinMobileTopmostChecked = WinMobileTopmostChecked);
            }
        }

        public bool MobileDoubleChecked
        {
            get { return GetProperty(() => MobileDoubleChecked); }
            set
            {
                SetProperty(() => MobileDoubleChecked, value,
                    saveHandler: () => this.GetUserConfig().MobileDoubleChecked = MobileDoubleChecked);
            }
        }

        public int ScreenShotDirection
        {
            get { return GetProperty(() => ScreenShotDirection); }
            set { SetProperty(() => ScreenShotDirection, value, saveHandler: () => this.GetUserConfig().ScreenShotDirection = value); }
        }

        public int ScreenShotFormat
        {
            get { return GetProperty(() => ScreenShotFormat); }
            set { SetProperty(() => ScreenShotFormat, value, saveHandler: () => this.GetUserConfig().ScreenShotFormat = value); }
        }

        public int PrimaryKeyIndex
        {
            get { return GetProperty(() => PrimaryKeyIndex); }
            set { SetProperty(() => PrimaryKeyIndex, value, saveHandler: () => this.GetUserConfig().PrimaryKeyIndex = value); }
        }

        public bool IsScreenShotPopup
        {
            get { return GetProperty(() => IsScreenShotPopup); }
            set { SetProperty(() => IsScreenShotPopup, value, saveHandler: () => this.GetUserConfig().IsScreenShotPopup = value); }
        }

        public string ScreenShotDir
        {
            get { return GetProperty(() => ScreenShotDir); }
            set { SetProperty(() => ScreenShotDir, value, saveHandler: () => this.GetUserConfig().ScreenShotDir = value); }
        }

        public string ApiKey
        {
            get { return GetProperty(() => ApiKey); }
            set { SetProperty(() => ApiKey, value, saveHandler: () => this.GetUserConfig().ApiKey = value); }
        }

        public bool AutoResetIp
        {
            get { return GetProperty(() => AutoResetIp); }
            set { SetProperty(() => AutoResetIp, value, saveHandler: () => this.GetUserConfig().AutoResetIp = value); }
        }

        // ---------- HID 连接 ----------
        // 串口端口名（空 = 自动发现）
        public string HidPort
        {
            get { return GetProperty(() => HidPort); }
            set { SetProperty(() => HidPort, value, saveHandler: () => this.GetUserConfig().HidPort = value); }
        }

        // 可用 COM 口列表
        public ObservableCollection<string> HidPorts { get; } = new ObservableCollection<string>();

        // 校准配置 JSON 路径（可留空）
        public string HidProfile
        {
            get { return GetProperty(() => HidProfile); }
            set { SetProperty(() => HidProfile, value, saveHandler: () => this.GetUserConfig().HidProfile = value); }
        }

        public bool HidAutoDiscover
        {
            get { return GetProperty(() => HidAutoDiscover); }
            set { SetProperty(() => HidAutoDiscover, value, saveHandler: () => this.GetUserConfig().HidAutoDiscover = value); }
        }

        /// <summary>
        /// Display-only feedback written by HidTestCommand. It uses a plain backing field and has
        /// no saveHandler, so it is never stored in the config.
        /// </summary>
        private string _hidStatus;
        public string HidStatus
        {
            get { return _hidStatus; }
            set { SetProperty(ref _hidStatus, value, () => HidStatus); }
        }

        /// <summary>
        /// Refills the existing collection instead of replacing it, so the get-only HidPorts stays
        /// the same bound instance. Runs once at construction and again from
        /// RefreshHidPortsCommand.
        /// </summary>
        private void RefreshHidPorts()
        {
            HidPorts.Clear();
            foreach (var p in HidBridgeClient.AvailablePorts()) HidPorts.Add(p);
        }

        public RelayCommand RefreshHidPortsCommand { get; }
        public RelayCommand HidTestCommand { get; }
        public RelayCommand HidProfileCommand { get; }

        public UCSetupViewModel()
        {
            // In the designer no config is loaded and no command is created, so every command
            // property stays null there.
            if (this.IsInDesignMode()) return;

            var model = this.GetUserConfig();
            // A blank, missing or deleted screenshot folder falls back to the desktop. The
            // fallback is written into the config model itself before it is copied to
            // ScreenShotDir.
            if (string.IsNullOrWhiteSpace(model.ScreenShotDir) || !Directory.Exists(model.ScreenShotDir))
            {
                model.ScreenShotDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            // SetProperty is called directly, not through the property setters, so these loads
            // pass no saveHandler and startup does not write the values back.
            SetProperty(() => ApiKey, model.ApiKey);
            SetProperty(() => ImageQuality, model.ImageQuality);
            SetProperty(() => ScreenShotDirection, model.ScreenShotDirection);
            SetProperty(() => ScreenShotFormat, model.ScreenShotFormat);
            SetProperty(() => PrimaryKeyIndex, model.PrimaryKeyIndex);
            SetProperty(() => ScreenShotDir, model.ScreenShotDir);
            SetProperty(() => IsScreenShotPopup, model.IsScreenShotPopup);
            SetProperty(() => MemoryWinLocation, model.MemoryWinLocation);
            SetProperty(() => IsAutoBackup, model.IsAutoBackup);
            SetProperty(() => AutoResetIp, model.AutoResetIp);
            SetProperty(() => RunCancelChecked, model.RunCancelChecked);
            SetProperty(() => WinMobileTopmostChecked, model.WinMobileTopmostChecked);
            SetProperty(() => MobileDoubleChecked, model.MobileDoubleChecked);
            SetProperty(() => HidPort, model.HidPort);
            SetProperty(() => HidProfile, model.HidProfile);
            SetProperty(() => HidAutoDiscover, model.HidAutoDiscover);
            RefreshHidPorts();

            RefreshHidPortsCommand = new RelayCommand(RefreshHidPorts);

            // An empty HidPort triggers board discovery first. Every outcome, including an
            // exception, ends up as text in HidStatus instead of propagating.
            HidTestCommand = new RelayCommand(() =>
            {
                try
                {
                    var port = HidPort;
                    if (string.IsNullOrWhiteSpace(port))
                    {
                        port = HidBridgeClient.DiscoverBoard(500);           // 自动发现板子
                        if (string.IsNullOrEmpty(port)) { HidStatus = "未发现板子：确认板子已插在电脑 USB 上"; return; }
                        // Assigning through the setter persists the discovered port, so later
                        // tests use it without discovering again.
                        HidPort = port;
                    }
                    // The client is disposed when the block ends, so the test only checks that the
                    // port opens and keeps no connection.
                    using (var h = new HidBridgeClient { PortName = port })
                    {
                        // A profile is loaded only when a path is set; a blank HidProfile leaves
                        // the client without one.
                        if (!string.IsNullOrWhiteSpace(HidProfile)) h.LoadProfile(HidProfile);
                        // Open reports success as a bool. On failure LastError gives the reason;
                        // on success the client's string form is shown.
                        HidStatus = h.Open() ? $"连接成功：{h}" : $"连接失败：{h.LastError}";
                    }
                }
                catch (Exception ex) { HidStatus = $"异常：{ex.Message}"; }
            });

            // Filters to .json files. Cancelling leaves HidProfile unchanged, and a selection is
            // persisted through its setter.
            HidProfileCommand = new RelayCommand(() =>
            {
                var openFileDialog = new OpenFileDialog { Filter = "校准配置(*.json)|*.json" };
                if (openFileDialog.ShowDialog() == true)
                {
                    HidProfile = openFileDialog.FileName;
                }
            });

            // IsFolderPicker makes the dialog return a folder path, which is persisted through the
            // ScreenShotDir setter only when the user confirms.
            ScreenShotDirCommand = new RelayCommand(() =>
            {
                CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();
                openFileDialog.Title = "选择文件夹";
                openFileDialog.Multiselect = false;
                openFileDialog.IsFolderPicker = true;
                if (openFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    ScreenShotDir = openFileDialog.FileName;
                }
            });
            BackupCommand = new RelayCommand(() =>
            {
                // The suggested name is the prefix followed by ten digits for the current month,
                // day, hour, minute and second, with a .data extension. A cancelled dialog returns
                // null and nothing is written.
                var file = ChooseSaveFile("保存至", $"备份{DateTime.Now:MMddHHmmss}", ".data");
                if (file != null)
                {
                    try
                    {
                        BackupConfigHelper.Backup(file);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged to the console and rethrown, so a failed backup
                        // still propagates out of the command.
                        Console.WriteLine(ex);
                        throw;
                    }
                }
            });
            RecoverCommand = new RelayCommand(() =>
            {
                var file = SelectFileWpf();
                // A path that no longer exists after selection is ignored without any message.
                if (file != null && File.Exists(file))
                {
                    try
                    {
                        BackupConfigHelper.Recover(file);
                        // The user is told to start the program again by hand before either
                        // relaunch branch runs.
                        ZdfFlatUI.ZMessageBox.Show("点击确定后应用程序即将退出，请手动再次运行", "提示");
                        var v = Environment.OSVersion.Version;
                        // For OS version 6.1 or lower, the executable is started directly. Its
                        // path is made by replacing ".dll" with ".exe" in the executing assembly's
                        // location.
                        if (v.Major < 6 || (v.Major == 6 && v.Minor <= 1))
                        {
                            var exePath = Assembly.GetExecutingAssembly().Location;
                            exePath = exePath.Replace(".dll", ".exe");
                            Process.Start(exePath);
                        }
                        else
                        {
                            // On later versions, WinForms Application.Restart launches the new
                            // instance.
                            System.Windows.Forms.Application.Restart();
                        }

                        // Both branches only start a new process; this call ends the current WPF
                        // application.
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch (Exception ex)
                    {
                        // As with backup, a failed restore is logged and rethrown.
                        Console.WriteLine(ex);
                        throw;
                    }
                }
            });
            SoftType = RuntimeData.SoftType;
            // The handler runs on the UI thread, so SoftType changes raised from elsewhere update
            // the bound view there.
            this.GetEvent<SoftTypeChangedEvent>().Subscribe(type =>
            {
                this.SoftType = type;
            }, Prism.Events.ThreadOption.UIThread);
        }

        public RelayCommand ScreenShotDirCommand { get; }

        public RelayCommand BackupCommand { get; set; }

        public RelayCommand RecoverCommand { get; set; }

        /// <summary>
        /// Returns the chosen .data path, or null when the dialog is cancelled.
        /// </summary>
        private string SelectFileWpf()
        {
            var openFileDialog = new OpenFileDialog { Filter = "备份文件(*.data)|*.data" };

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else return null;
        }

        /// <summary>
        /// Preset title, name and extension are applied, and the filter allows only .data. Returns
        /// the chosen path, or null on cancel.
        /// </summary>
        private static string ChooseSaveFile(string title, string fileName, string defaultExt)
        {
            var saveFileDialog = new SaveFileDialog();

            saveFileDialog.Title = title;
            saveFileDialog.FileName = fileName;
            saveFileDialog.DefaultExt = defaultExt;
            saveFileDialog.Filter = $"备份文件(*.data)|*.data";
            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }
            else return null;
        }
    }
}
