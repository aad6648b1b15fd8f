/*
 * View model for a window that installs an .ipa file on every device in ElfInfos.
 * UploadFileCommand uploads the chosen file to each device in turn. When an upload returns true,
 * it sends a Lua script through RunLuaContentAsync that calls ipaInstall on the uploaded copy.
 * Upload target and install path follow SoftType: TouchSprite uses SelectedRoot and Path relative
 * to userPath(), and the other kind uses SelectedRoot under /var/touchelf. Devices whose upload
 * failed are listed in the closing message box.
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
    public class WinInstallIPAViewModel : ViewModelBase
    {
        public WinInstallIPAViewModel()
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
                // Non-TouchSprite devices get /var as SelectedRoot and an empty Path; SelectedRoot
                // is then passed as the upload path with an empty root.
                Roots = new List<string> { "/" };
                SelectedRoot = "/var";
                Path = "";
                #endregion
            }

            BrowseFileCommand = new RelayCommand(() =>
            {
                FileName = SelectFileWpf();
            });

            UploadFileCommand = new RelayCommand(async () =>
            {
                if (!System.IO.File.Exists(FileName)) return;
                IsBusy = true;
                // Collects the alias of each device whose upload returned false, or its device
                // name when the alias is null.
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

                    // Pauses 2000 ms per device after the upload before the install script is
                    // sent.
                    await Task.Delay(2000);

                    if (SoftType == SoftType.TouchSprite)
                    {
                        #region 触动X
                        // The name is only Lua-escaped because it goes straight into a Lua
                        // double-quoted string with no shell in between. The result is shown on
                        // the device for 3 seconds. The file is looked for in Path under the root,
                        // where it was uploaded: res and "/sub/" give /res/sub/.
                        await elfInfo.Control.RunLuaContentAsync("flag = ipaInstall(userPath()..\"" + EscapeLua(("/" + SelectedRoot + "/" + Path.Trim('/') + "/").Replace("//", "/")) + EscapeLua(System.IO.Path.GetFileName(FileName)) + "\");if flag == 1 then dialog(\"安装成功\",3) else dialog(\"安装失败\",3) end");
                        #endregion
                    }
                    else
                    {
                        #region 精灵
                        // For this kind no result dialog is shown. The path is built from
                        // /var/touchelf, then "/", SelectedRoot, "/" and the Lua-escaped file
                        // name.
                        await elfInfo.Control.RunLuaContentAsync("ipaInstall(\"/var/touchelf\"..\"/" + SelectedRoot + "/" + EscapeLua(System.IO.Path.GetFileName(FileName)) + "\")");
                        #endregion
                    }
                    #endregion

                }
                IsBusy = false;
                BusyContent = "上传中";
                // Shows the completion text only when no upload failed; otherwise it shows the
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

        public RelayCommand BrowseFileCommand { get; set; }
        public RelayCommand UploadFileCommand { get; set; }

        /// <summary>
        /// Only .ipa files are offered; returns the chosen path, or null when the dialog is
        /// cancelled.
        /// </summary>
        private string SelectFileWpf()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "ipa文件 (*.ipa)|*.ipa";
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            else return null;
        }

        /// <summary>
        /// Escapes backslashes before double quotes, so a\b becomes a\\b and a"b becomes a\"b
        /// inside the Lua string.
        /// </summary>
        private static string EscapeLua(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
