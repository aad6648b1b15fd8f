/*
 * Keeps a helper process named MobileDevice32 running and polls, once a second, a shared memory
 * block for its JSON status: a state text and a list of local ports. Each poll updates DevStatus,
 * and enables installing when at least one port is listed. The install command copies the chosen
 * .deb file over SCP to each port on the loopback address, then installs it over SSH. The polling
 * loop and the install command share _shareState, which holds the last status that parsed.
 */
using GalvaTro.Util;
using GalvaTro.Wpf.Util;
using GalvaTro.Wpf.Util.Mvvm;
using GalvaTro.Wpf.Util.Extensions;
using Microsoft.Win32;
using Newtonsoft.Json;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using GalvaTro.Models;

namespace ElfControl.ViewModels
{
    class UCToolUsbDebViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance of this view model shares one memory object, and each
        /// constructor calls Init on it again with the same name.
        /// </summary>
        private static readonly ShareMem MemDB = new ShareMem();
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, used both as the mapped size and as the read buffer
        /// length.
        /// </summary>
        private static long MemSize = 1024 * 1024;

        /// <summary>
        /// Replaced only by a successful parse, so after the first good read it is never null
        /// again, and it keeps the last good state if later reads fail.
        /// </summary>
        private ShareState _shareState;

        public string Port
        {
            get => this.GetProperty(() => Port);
            set => this.SetProperty(() => Port, value);
        }
        public string FileName
        {
            get => this.GetProperty(() => FileName);
            set => this.SetProperty(() => FileName, value);
        }
        public string DevStatus
        {
            get => this.GetProperty(() => DevStatus);
            set => this.SetProperty(() => DevStatus, value);
        }
        public bool AllowInstall
        {
            get => this.GetProperty(() => AllowInstall);
            set => this.SetProperty(() => AllowInstall, value);
        }

        public RelayCommand InstallCommand { get; set; }

        public RelayCommand BrowserCommand { get; set; }

        public class ShareState
        {
            public string State { get; set; }
            public List<int> Ports { get; set; } = new List<int>();
        }

        public UCToolUsbDebViewModel()
        {
            MemDB.Init("MobileDevice32", MemSize);

            // Kills any running helper first, so the loop's first StartProcess call launches a
            // fresh one.
            StopProcess();
            // The loop has no exit or cancellation, and calling StartProcess on every pass
            // relaunches the helper if it has stopped.
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (true)
                {
                    StartProcess();
                    if (ReadMemState() && _shareState != null)
                    {
                        DevStatus = _shareState.State;
                        DispatcherHelper.Invoke(() =>
                        {
                            // Set on the dispatcher because CanExecute reads AllowInstall, and the
                            // requery is triggered right after.
                            AllowInstall = _shareState.Ports.Count > 0;
                            RefreshCommand();
                        });
                    }

                    System.Threading.Thread.Sleep(1000);
                }
            });

            // Disables the command while a background task installs to every port in turn, then
            // re-enables it after all ports are done.
            InstallCommand = new RelayCommand(async () =>
            {
                if (_shareState == null) return;
                AllowInstall = false;
                RefreshCommand();
                await Task.Run(() =>
                {
                    foreach (var item in _shareState.Ports)
                    {
                        try
                        {
                            var port = item;
                            // A valid Port entry overrides every listed port: with three ports
                            // listed and Port set to 2222, all three passes target 2222.
                            if (!string.IsNullOrWhiteSpace(Port) && int.TryParse(Port, out var i))
                            {
                                port = i;
                            }

                            using (var scpClient = new ScpClient("127.0.0.1", port, "root", "alpine"))
                            {
                                scpClient.Connect();
                                scpClient.Upload(new System.IO.FileInfo(FileName), "/var/local/1");
                            }
                            using (var sshClient = new SshClient("127.0.0.1", port, "root", "alpine"))
                            {
                                sshClient.Connect();
                                // Because the steps are joined with &&, a failed dpkg install
                                // skips the remaining steps, so the uploaded file stays at
                                // /var/local/1.
                                var cmd = $"PATH=/usr/bin:$PATH && dpkg -i /var/local/1 && rm /var/local/1 && killall SpringBoard";
                                var s = sshClient.CreateCommand(cmd);
                                s.Execute();
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                });
                AllowInstall = true;
                RefreshCommand();
            }, () => AllowInstall && !string.IsNullOrWhiteSpace(FileName) && _shareState != null);

            BrowserCommand = new RelayCommand(() =>
            {
                var fileName = SelectFileWpf();
                if (fileName is not null)
                {
                    FileName = fileName;
                    RefreshCommand();
                }
            });
        }

        private string SelectFileWpf()
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = "DEB (.deb)|*.deb"
            };
            if (fileDialog.ShowDialog() == true) return fileDialog.FileName;
            return null;
        }

        private void RefreshCommand()
        {
            // Queued on the dispatcher so the background loop can ask WPF to re-evaluate every
            // command's CanExecute.
            DispatcherHelper.BeginInvoke(new Action(System.Windows.Input.CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// Returns true only when Read returns 0 and the whole buffer, decoded as UTF-8,
        /// deserializes to a non-null object.
        /// </summary>
        private bool ReadMemState()
        {
            byte[] content = new byte[MemSize];
            if (0 == MemDB.Read(ref content, 0, (int)MemSize))
            {
                var str = Encoding.UTF8.GetString(content);
                try
                {
                    var share = JsonConvert.DeserializeObject<ShareState>(str);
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

        /// <summary>
        /// Kills every process with that name, not only one started by this class.
        /// </summary>
        public static void StopProcess()
        {
            Process[] processes = Process.GetProcessesByName("MobileDevice32");
            foreach (var process in processes)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Returns early if any process with that name exists, so polling every second does not
        /// start duplicates.
        /// </summary>
        private void StartProcess()
        {
            Process[] processes = Process.GetProcessesByName("MobileDevice32");
            if (processes.Length > 0)
            {
                return;
            }

            Process process = new Process();
            process.StartInfo.FileName = "mobileDevice32\\MobileDevice32.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
        }
    }
}
