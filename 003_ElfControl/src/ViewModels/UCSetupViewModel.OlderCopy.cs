/*
 * Backs a settings screen whose values live on the shared user config object returned by
 * GetUserConfig. The constructor copies that config into the bound properties, and most property
 * setters pass a callback that writes the new value back to the config. Three commands let the
 * user pick the screenshot folder, save a backup .data file through BackupConfigHelper, and
 * restore one, which also restarts the application. SoftType is not stored in config; it follows
 * RuntimeData and the SoftTypeChangedEvent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using Microsoft.WindowsAPICodePack.Dialogs;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Mvvm;
using Prism.Events;

namespace ElfControl.ViewModels
{
    public class UCSetupViewModel : ViewModelBase
    {
        public UCSetupViewModel()
        {
            // In design mode nothing is read from config, and the commands and the event
            // subscription are never created, so they stay null for the designer.
            if (this.IsInDesignMode()) return;
            var config = this.GetUserConfig();
            // The fallback is written into the config object itself, so a blank folder or one that
            // has since been deleted is replaced there by the Desktop path, not only on screen.
            if (string.IsNullOrWhiteSpace(config.ScreenShotDir) || !Directory.Exists(config.ScreenShotDir))
            {
                config.ScreenShotDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            // These calls pass no write-back callback, so loading values that already came from
            // config does not push them into it again.
            this.SetProperty(() => ApiKey, config.ApiKey);
            this.SetProperty(() => ImageQuality, config.ImageQuality);
            this.SetProperty(() => ScreenShotDirection, config.ScreenShotDirection);
            this.SetProperty(() => ScreenShotFormat, config.ScreenShotFormat);
            this.SetProperty(() => PrimaryKeyIndex, config.PrimaryKeyIndex);
            this.SetProperty(() => ScreenShotDir, config.ScreenShotDir);
            this.SetProperty(() => IsScreenShotPopup, config.IsScreenShotPopup);
            this.SetProperty(() => MemoryWinLocation, config.MemoryWinLocation);
            this.SetProperty(() => IsAutoBackup, config.IsAutoBackup);
            this.SetProperty(() => AutoResetIp, config.AutoResetIp);
            this.SetProperty(() => RunCancelChecked, config.RunCancelChecked);
            this.SetProperty(() => WinMobileTopmostChecked, config.WinMobileTopmostChecked);
            this.SetProperty(() => MobileDoubleChecked, config.MobileDoubleChecked);
            this.ScreenShotDirCommand = new RelayCommand(() =>
            {
                var dialog = new CommonOpenFileDialog
                {
                    Title = @"选择文件夹",
                    Multiselect = false,
                    IsFolderPicker = true,
                };
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    // The assignment goes through the ScreenShotDir setter, which also stores the
                    // chosen folder in the user config.
                    this.ScreenShotDir = dialog.FileName;
                }
            });
            BackupCommand = new RelayCommand(() =>
            {
                // The suggested name is the prefix followed by month, day, hour, minute and second
                // digits with no year, and the .data extension comes from the dialog's default
                // extension.
                var path = ChooseSaveFile("保存至", $"备份{DateTime.Now:MMddHHmmss}", ".data");
                // ChooseSaveFile returns null when the dialog is cancelled, and then no backup is
                // written.
                if (path is not null)
                {
                    try
                    {
                        BackupConfigHelper.Backup(path);
                    }
                    catch (Exception e)
                    {
                        // The error is printed and then rethrown, so a failed backup still
                        // propagates out of the command.
                        Console.WriteLine(e);
                        throw;
                    }
                }
            });
            RecoverCommand = new RelayCommand(() =>
            {
                // Null means the dialog was cancelled, and the existence check skips a path that
                // no longer exists.
                var path = this.SelectFileWpf();
                if (path != null && File.Exists(path))
                {
                    try
                    {
                        BackupConfigHelper.Recover(path);
                        // The message box comes after Recover, so the user is only told about the
                        // restart once the restore call has returned without throwing.
                        ZdfFlatUI.ZMessageBox.Show("点击确定后应用程序即将退出，请手动再次运行", "提示");
                        // True for OS version 6.1 or lower: for example, 6.1 takes this branch,
                        // while 6.2 and 10.0 use Application.Restart.
                        if(Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && !(Environment.OSVersion.Version.Minor > 1)))
                        {
                            string strPath = Assembly.GetExecutingAssembly().Location;
                            // The executable path is built from the executing assembly's path, for
                            // example App.dll becomes App.exe, and a path that already ends in
                            // .exe is unchanged.
                            strPath = strPath.Replace(".dll", ".exe");
                            Process.Start(strPath);
                        }
                        else
                        {
                            System.Windows.Forms.Application.Restart();
                        }
                        // Runs after either restart branch, so the old instance closes while the
                        // newly started one loads the restored data.
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        throw;
                    }
                }
            });
            SoftType = RuntimeData.SoftType;
            // Events are delivered on the UI thread, so the bound SoftType can be set directly.
            this.GetEvent<SoftTypeChangedEvent>().Subscribe((type) =>
            {
                SoftType = type;
            }, ThreadOption.UIThread);
        }

        /// <summary>
        /// There is no write-back callback, so this value is never persisted; it is seeded from
        /// RuntimeData and updated by the event.
        /// </summary>
        public SoftType SoftType
        {
            get => this.GetProperty(() => SoftType);
            set => this.SetProperty(() => SoftType, value);
        }

        public int ImageQuality
        {
            get => this.GetProperty(() => ImageQuality);
            // This group of callbacks reads the property back after it is set, while the setters
            // further down copy the incoming value.
            set => this.SetProperty(() => ImageQuality, value, () => { this.GetUserConfig().ImageQuality = ImageQuality; });
        }

        public bool MemoryWinLocation
        {
            get => this.GetProperty(() => MemoryWinLocation);
            set => this.SetProperty(() => MemoryWinLocation, value, () => { this.GetUserConfig().MemoryWinLocation = MemoryWinLocation; });
        }

        public bool IsAutoBackup
        {
            get => this.GetProperty(() => IsAutoBackup);
            set => this.SetProperty(() => IsAutoBackup, value, () => { this.GetUserConfig().IsAutoBackup = IsAutoBackup; });
        }
        public bool RunCancelChecked
        {
            get => this.GetProperty(() => RunCancelChecked);
            set => this.SetProperty(() => RunCancelChecked, value, () => { this.GetUserConfig().RunCancelChecked = RunCancelChecked; });
        }
        public bool WinMobileTopmostChecked
        {
            get => this.GetProperty(() => WinMobileTopmostChecked);
            set => this.SetProperty(() => WinMobileTopmostChecked, value, () => { this.GetUserConfig().WinMobileTopmostChecked = WinMobileTopmostChecked; });
        }
        public bool MobileDoubleChecked
        {
            get => this.GetProperty(() => MobileDoubleChecked);
            set => this.SetProperty(() => MobileDoubleChecked, value, () => { this.GetUserConfig().MobileDoubleChecked = MobileDoubleChecked; });
        }

        public int ScreenShotDirection
        {
            get => this.GetProperty(() => ScreenShotDirection);
            // The integer is stored in config as is; nothing here checks its range.
            set => this.SetProperty(() => ScreenShotDirection, value, () => { this.GetUserConfig().ScreenShotDirection = value; });
        }

        /// <summary>
        /// 截图格式
        /// </summary>
        public int ScreenShotFormat
        {
            get => this.GetProperty(() => ScreenShotFormat);
            set => this.SetProperty(() => ScreenShotFormat, value, () => { this.GetUserConfig().ScreenShotFormat = value; });
        }

        public int PrimaryKeyIndex
        {
            get => this.GetProperty(() => PrimaryKeyIndex);
            set => this.SetProperty(() => PrimaryKeyIndex, value, () => { this.GetUserConfig().PrimaryKeyIndex = value; });
        }

        public bool IsScreenShotPopup
        {
            get => this.GetProperty(() => IsScreenShotPopup);
            set => this.SetProperty(() => IsScreenShotPopup, value, () => { this.GetUserConfig().IsScreenShotPopup = value; });
        }

        public string ScreenShotDir
        {
            get => this.GetProperty(() => ScreenShotDir);
            // This is set from the constructor fallback, the folder picker, or a direct binding,
            // and only setter calls that carry this callback write to config.
            set => this.SetProperty(() => ScreenShotDir, value, () => { this.GetUserConfig().ScreenShotDir = value; });
        }

        public string ApiKey
        {
            get => this.GetProperty(() => ApiKey);
            set => this.SetProperty(() => ApiKey, value, () => { this.GetUserConfig().ApiKey = value; });
        }

        public bool AutoResetIp
        {
            get => this.GetProperty(() => AutoResetIp);
            set => this.SetProperty(() => AutoResetIp, value, () => { this.GetUserConfig().AutoResetIp = value; });
        }

        public RelayCommand ScreenShotDirCommand { get; }

        public RelayCommand BackupCommand { get; set; }

        public RelayCommand RecoverCommand { get; set; }

        /// <summary>
        /// Limits the choice to .data files and returns null on cancel, so the recover command only
        /// acts on a path the user confirmed.
        /// </summary>
        private string SelectFileWpf()
        {
            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "备份文件(*.data)|*.data"
            };
            if (fileDialog.ShowDialog() == true) return fileDialog.FileName;
            return null;
        }

        /// <summary>
        /// Static because it uses no instance state; DefaultExt is appended when the user types a
        /// name without an extension.
        /// </summary>
        private static string ChooseSaveFile(string title, string fileName, string defaultExt)
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = title,
                FileName = fileName,
                DefaultExt = defaultExt,
                Filter = "备份文件(*.data)|*.data"
            };
            if (fileDialog.ShowDialog() == true) return fileDialog.FileName;

            return null;
        }
    }
}
