using GalvaTro.Util;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.UC;
using Microsoft.Win32;
using Newtonsoft.Json;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ElfControl.ViewModels
{
    internal class UCToolUsbDebViewModel : ViewModelBase
    {
        /// <summary>
        /// Shape of the JSON read from the segment: a display state and the local ports used for
        /// SCP and SSH during install.
        /// </summary>
        public class ShareState
        {
            public string State { get; set; }
            public List<int> Ports { get; set; } = new List<int>();
        }

        private ShareState _shareState;
        private static readonly ShareMem MemDB = new ShareMem();
        /// <summary>
        /// 1048576 is 1024 × 1024, one mebibyte. The same size is used to open the segment and for
        /// each read.
        /// </summary>
        private static long MemSize = 1048576;

        public UCToolUsbDebViewModel()
        {
            MemDB.Init("MobileDevice32", MemSize);
            // Killing any existing helper first means the loop below starts a fresh instance.
            StopProcess();
            Task.Run(async () =>
            {
                // The loop has no exit condition, so polling continues for as long as the process
                // runs.
                while (true)
                {
                    StartProcess();
                    if (ReadMemState())
                    {
                        if (_shareState != null)
                        {
                            DevStatus = _shareState.State;
                            // AllowInstall becomes true only when at least one port is published.
                            DispatcherHelper.Invoke(() => { AllowInstall = _shareState.Ports.Count > 0; RefreshCommand(); });
                        }
                    }
                    Thread.Sleep(1000);
                }
            });
            InstallCommand = new RelayCommand(async () =>
            {
                if (_shareState == null) return;
                // Clearing AllowInstall disables the command while the install runs. It is set
                // back to true after every port has been tried, even when some failed.
                AllowInstall = false;
                RefreshCommand();
                await Task.Run(() =>
                {
                    foreach (var item in _shareState.Ports)
                    {
                        try
                        {
                            var port = item;
                            // A numeric Port entry overrides each published port. For example,
                            // Port "2222" with ports [5000, 5001] installs to 2222 twice.
                            if (!string.IsNullOrWhiteSpace(Port) && int.TryParse(Port, out var p))
                            {
                                port = p;
                            }
                            using (ScpClient client = new ScpClient("127.0.0.1", port, "root", "alpine"))
                            {
                                client.Connect();
                                // The package goes to a fixed remote path. The SSH command then
                                // runs dpkg on it, deletes it and kills SpringBoard, and the &&
                                // chain stops at the first failing step.
                                client.Upload(new FileInfo(FileName), "/var/local/1");
                            }
                            using (SshClient client = new SshClient("127.0.0.1", port, "root", "alpine"))
                            {
                                client.Connect();
                                var command = client.CreateCommand("PATH=/usr/bin:$PATH && dpkg -i /var/local/1 && rm /var/local/1 && killall SpringBoard");
                                command.Execute();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one port is only logged, and the loop moves on to the
                            // next port.
                            Console.WriteLine(ex.Message);
                        }
                    }
                });
                AllowInstall = true;
                RefreshCommand();
            }, () => AllowInstall && !string.IsNullOrWhiteSpace(FileName) && _shareState != null);
            BrowserCommand = new RelayCommand(() =>
            {
                var file = SelectFileWpf();
                if (file != null)
                {
                    FileName = file;
                    RefreshCommand();
                }
            });
        }

        public string Port { get => GetProperty(() => Port); set => SetProperty(() => Port, value); }
        public string FileName { get => GetProperty(() => FileName); set => SetProperty(() => FileName, value); }
        public string DevStatus { get => GetProperty(() => DevStatus); set => SetProperty(() => DevStatus, value); }

        public bool AllowInstall { get => GetProperty(() => AllowInstall); set => SetProperty(() => AllowInstall, value); }

        public RelayCommand InstallCommand { get; set; }
        public RelayCommand BrowserCommand { get; set; }

        private string SelectFileWpf()
        {
            var openFileDialog = new OpenFileDialog { Filter = "DEB (.deb)|*.deb" };

            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else return null;
        }


        private void RefreshCommand()
        {
            // Posting InvalidateRequerySuggested to the dispatcher makes WPF re-run each command's
            // CanExecute, for example after FileName or AllowInstall changes.
            DispatcherHelper.BeginInvoke(CommandManager.InvalidateRequerySuggested);
        }

        private bool ReadMemState()
        {
            // The whole segment is read and decoded, and a 0 return from Read is taken as success.
            // A null result or a JSON error keeps the previous _shareState and returns false.
            byte[] content = new byte[MemSize];
            if (MemDB.Read(ref content, 0, (int)MemSize) == 0)
            {
                string json = Encoding.UTF8.GetString(content);
                try
                {
                    ShareState share = JsonConvert.DeserializeObject<ShareState>(json);
                    if (share != null)
                    {
                        _shareState = share;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            return false;
        }

        public static void StopProcess()
        {
            // Kills every process with that name, not only ones started by this class.
            foreach (var process in Process.GetProcessesByName("MobileDevice32"))
            {
                process.Kill();
            }
        }

        private void StartProcess()
        {
            // Starts at most one helper: any existing process with the name counts as running.
            if (Process.GetProcessesByName("MobileDevice32").Length > 0)
            {
                return;
            }
            Process process = new Process();
            process.StartInfo.FileName = @"mobileDevice32\MobileDevice32.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // Output is redirected but not read anywhere in this class.
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
        }
    }
}
