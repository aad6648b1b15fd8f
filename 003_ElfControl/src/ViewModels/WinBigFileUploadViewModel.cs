/*
 * Copies a chosen local file into a "root" folder under the current directory, serves that folder
 * through an in-process FTP server, and runs a Lua script on every connected device so that each
 * one fetches the file. The script comes from a resource template whose placeholders are filled
 * with the server address, the target folder, the file name and the finish code. Devices are
 * handled one at a time, with polling once a second. Each device is first waited on until the
 * server's tracer reports a user connection, and then until no users remain connected.
 * `_isConnect` is shared between the tracer event handler and this loop. `OnViewUnloaded` cancels
 * the wait and leaves the command early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Properties;
using FtpTest.FtpServer;
using FtpTest.FtpServer.Authenticate;
using FtpTest.FtpServer.Connections;
using FtpTest.FtpServer.File;
using FtpTest.FtpServer.Trace;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class WinBigFileUploadViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first upload only and reused by later uploads.
        /// </summary>
        private FtpServer _server;
        /// <summary>
        /// Replaced on every upload, so `OnViewUnloaded` cancels the most recent one.
        /// </summary>
        private CancellationTokenSource _cancelSource;
        public WinBigFileUploadViewModel()
        {
            Roots = new List<string>() { "lua", "res", "config", "plugin", "log" };
            SelectedRoot = "res";
            Path = "/";
            FinishCode = "dialog(\"上传成功\",3)";
            BrowseFileCommand = new RelayCommand(() =>
            {
                FileName = SelectFileWpf();
            });
            UploadFileCommand = new RelayCommand(async () =>
            {
                // Does nothing when no file is chosen or the file no longer exists.
                if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName)) return;
                IsBusy = true;
                // This folder is the FTP root that devices download from.
                var root = System.IO.Path.Combine(Environment.CurrentDirectory, "root");
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }

                _cancelSource = new CancellationTokenSource();
                if (_server == null)
                {
                    BusyContent = "启动服务中";
                    _server = new FtpServer(new IPEndPoint(IPAddress.Any, 21), new SimpleFileProviderFactory(root),
                        new LocalDataConnectionFactory(), new SimpleAuthenticator("a", "a"));
                    _server.Tracer.UserConnected += Tracer_UserConnected;
                    // Not awaited: the server keeps running in the background while the command
                    // goes on to copy the file and drive the devices.
                    _server.RunAsync(_cancelSource.Token);
                }
                BusyContent = "拷贝数据中";
                var name = System.IO.Path.GetFileName(FileName);
                var destFileName = System.IO.Path.Combine(root, name);

                // The copy runs on the thread pool, and the true flag overwrites a same-named file
                // left in the FTP root.
                await Task.Run(() =>
                {
                    File.Copy(FileName, destFileName, true);
                });
                var content = Resources.lua_ftp;
                content = content.Replace("_SERVERIP_", this.GetUserConfig().LocalIp);
                content = content.Replace("_SERVERPORT_", this.GetUserConfig().LocalPort.ToString());
                // Example: SelectedRoot "res" with Path "/" fills the placeholder with "res/".
                content = content.Replace("_ROOT_", SelectedRoot + Path);
                content = content.Replace("_FILENAME_", name);
                content = content.Replace("_CODE_", FinishCode);
                // GetElfInfoFunc must be set before this runs, and only devices whose IsConnect is
                // true are sent the script.
                foreach (var elfInfo in GetElfInfoFunc().Where(x => x.IsConnect))
                {
                    BusyContent = "上传文件 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName);
                    // Cleared before the script runs so that a connection left from the previous
                    // device is not taken as this device's.
                    _isConnect = false;
                    await elfInfo.Control.RunLuaContentAsync(content);
                    // Waits until the device opens its FTP connection, as reported through
                    // Tracer_UserConnected.
                    while (true)
                    {
                        if (_cancelSource.IsCancellationRequested)
                        {
                            IsBusy = false;
                            return;
                        }

                        if (_isConnect) break;
                        BusyContent = "设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName) + " 等待传输";
                        await Task.Delay(1000);
                    }
                    // Once the connected-user count drops to zero, the transfer for this device is
                    // treated as finished.
                    while (true)
                    {
                        if (_cancelSource.IsCancellationRequested)
                        {
                            IsBusy = false;
                            return;
                        }

                        if (_server.Tracer.ConnectedUsersView.Count == 0) break;
                        BusyContent = "设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName) + " " + name + "传输中...";
                        await Task.Delay(1000);
                    }
                }
                // Reached after every device is done, and the copy in the FTP root is then
                // removed, with any delete failure ignored.
                IsBusy = false;
                BusyContent = "上传中";
                ZMessageBox.Show("上传完毕");
                try
                {
                    File.Delete(destFileName);
                }
                catch (Exception)
                {
                    //Ignore
                }
            });
        }

        /// <summary>
        /// Set from the tracer event and read by the polling loop in the upload command.
        /// </summary>
        private bool _isConnect = false;
        private void Tracer_UserConnected(IPEndPoint remoteAddress)
        {
            _isConnect = true;
        }

        public Func<List<ElfInfo>> GetElfInfoFunc { get; set; }

        public List<string> Roots
        {
            get => GetProperty<List<string>>();
            set => SetProperty<List<string>>(value);
        }

        public string SelectedRoot
        {
            get => GetProperty<string>();
            set => SetProperty<string>(value);
        }

        public string Path
        {
            get => GetProperty<string>();
            set => SetProperty<string>(value);
        }

        public string FinishCode
        {
            get => GetProperty<string>();
            set => SetProperty<string>(value);
        }

        public string FileName
        {
            get => GetProperty<string>();
            set => SetProperty<string>(value);
        }

        public RelayCommand BrowseFileCommand { get; set; }
        public RelayCommand UploadFileCommand { get; set; }

        /// <summary>
        /// Returns null when the dialog is cancelled, which makes the upload command return early.
        /// </summary>
        private string SelectFileWpf()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "All files (*.*)|*.*"
            };
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Cancelling ends whichever wait loop is running, and that loop clears IsBusy before
        /// returning.
        /// </summary>
        public override void OnViewUnloaded()
        {
            if (_server != null)
            {
                _server.Tracer.UserConnected -= Tracer_UserConnected;
            }
            _cancelSource?.Cancel();
        }
    }
}
