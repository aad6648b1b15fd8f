/*
 * View model for a window that installs a .deb package on every device in ElfInfos. For each
 * device, UploadFileCommand first uploads the chosen file. It then builds a Lua script that calls
 * os.execute to run dpkg -i on the uploaded copy, optionally followed by killall SpringBoard, and
 * sends it through RunLuaContentAsync. Where the file lands and where dpkg looks both depend on
 * SoftType: TouchSprite uses SelectedRoot and Path relative to userPath(), and the other kind uses
 * SelectedRoot under /var/touchelf. Devices whose upload failed are collected and named in the
 * final message box.
 */
using GalvaTro.Util;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using ZdfFlatUI;
using Path = System.IO.Path;


namespace ElfControl.ViewModels
{
    public class WinInstallDEBViewModel : ViewModelBase
    {
        public WinInstallDEBViewModel()
        {
            SoftType = RuntimeData.SoftType;

            if (RuntimeData.SoftType == SoftType.TouchSprite)
            {
                #region 触动X
                Roots = new List<string> { "lua", "res", "config", "plugin", "log" };
                SelectedRoot = "res";
                Path = "/";
                #endregion
            }
            else
            {
                #region 精灵
                // For the non-TouchSprite kind, SelectedRoot holds the folder itself (/var) and
                // Path stays empty, because the upload below passes SelectedRoot as the path
                // argument with an empty root.
                Roots = new List<string> { "/" };
                SelectedRoot = "/var";
                Path = "";
                #endregion
            }
            // On by default, which appends killall SpringBoard to every install command.
            IsLogout = true;

            BrowseFileCommand = new RelayCommand(() =>
            {
                FileName = SelectFileWpf();
            });

            UploadFileCommand = new RelayCommand(async () =>
            {
                if (!System.IO.File.Exists(FileName)) return;
                IsBusy = true;
                // Holds the name of each device whose upload returned false; an empty list at the
                // end means every upload returned true.
                var failed = new List<string>();

                foreach (var elfInfo in ElfInfos)
                {
                    BusyContent = "上传文件 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName);
                    bool uploaded = false;
                    #region 上传
                    if (SoftType == SoftType.TouchSprite)
                    {
                        #region 触动X
                        uploaded = await elfInfo.Control.UploadFile(FileName, SelectedRoot, Path, 10000);
                        #endregion
                    }
                    else
                    {
                        #region 精灵
                        uploaded = await elfInfo.Control.UploadFile(FileName, "", SelectedRoot, 10000);
                        #endregion
                    }
                    #endregion
                    // A device whose upload failed gets no install and is named at the end.
                    if (!uploaded)
                    {
                        failed.Add(elfInfo.DevAlias ?? elfInfo.DevName);
                        continue;
                    }

                    #region 安装
                    BusyContent = "安装文件 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName);

                    // Waits 2000 ms per device between the finished upload and the install script.
                    await Task.Delay(2000);

                    // The name is quoted for two layers, in this order. First each ' becomes '\''
                    // so it survives inside the shell's single quotes. Then EscapeLua doubles
                    // backslashes and escapes double quotes for the Lua string literal. For
                    // a'b.deb this gives a'\''b.deb and then a'\\''b.deb, which Lua reads back as
                    // a'\''b.deb for the shell. In the reverse order, Lua would read \' as a plain
                    // quote and the shell quoting would break.
                    string fileName = EscapeLua(System.IO.Path.GetFileName(FileName).Replace("'", "'\\''"));
                    string ssh = "";
                    if (SoftType == SoftType.TouchSprite)
                    {
                        #region 触动X
                        // The file was uploaded into Path under the root, so dpkg looks there too.
                        // For example, res and "/sub/" give /res/sub/, and res and "/" give /res/.
                        string folder = EscapeLua(("/" + SelectedRoot + "/" + Path.Trim('/') + "/").Replace("//", "/").Replace("'", "'\\''"));
                        ssh = "os.execute(\"dpkg -i '\"..userPath()..\"" + folder + fileName + "'\");";
                        if (IsLogout)
                        {
                            // With IsLogout set, && makes killall SpringBoard run only when dpkg
                            // exits successfully.
                            ssh = "os.execute(\"dpkg -i '\"..userPath()..\"" + folder + fileName + "' && killall SpringBoard\");";
                        }
                        #endregion
                    }
                    else
                    {
                        #region 精灵
                        // fileName is already escaped, and Replace collapses the doubled slash
                        // from the leading "/" plus "/var". So /var and x.deb give /var/x.deb, and
                        // the command installs /var/touchelf/var/x.deb.
                        string path = ("/" + SelectedRoot + "/" + fileName).Replace("//", "/");
                        ssh = "os.execute(\"dpkg -i '/var/touchelf\"..\"" + path + "'\");";
                        if (IsLogout)
                        {
                            ssh = "os.execute(\"dpkg -i '/var/touchelf\"..\"" + path + "' && killall SpringBoard\");";
                        }
                        #endregion
                    }
                    // The install outcome is not checked; only upload failures reach the final
                    // message.
                    await elfInfo.Control.RunLuaContentAsync(ssh);
                    #endregion

                }

                IsBusy = false;
                BusyContent = "上传中";
                // The box shows the completion text when failed is empty, and otherwise lists the
                // failed device names joined by a full-width comma.
                ZMessageBox.Show(failed.Count == 0 ? "安装完毕" : "上传失败 设备名称：" + string.Join("，", failed));
            });
        }



        public SoftType SoftType { get => GetProperty(() => SoftType); set => SetProperty(() => SoftType, value); }

        public List<ElfInfo> ElfInfos { get; set; }

        public List<string> Roots { get => GetProperty(() => Roots); set => SetProperty(() => Roots, value); }
        public string SelectedRoot { get => GetProperty(() => SelectedRoot); set => SetProperty(() => SelectedRoot, value); }

        public string Path
        {
            get => GetProperty(() => Path);
            set => SetProperty(() => Path, value);
        }
        public string FileName { get => GetProperty(() => FileName); set => SetProperty(() => FileName, value); }

        public bool IsLogout { get => GetProperty(() => IsLogout); set => SetProperty(() => IsLogout, value); }

        public RelayCommand BrowseFileCommand { get; set; }
        public RelayCommand UploadFileCommand { get; set; }

        private string SelectFileWpf()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "deb文件 (*.deb)|*.deb";
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else return null;
        }

        /// <summary>
        /// Backslashes are escaped before double quotes, so the backslashes added for quotes are
        /// not doubled again: a\b becomes a\\b and a"b becomes a\"b.
        /// </summary>
        private static string EscapeLua(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
