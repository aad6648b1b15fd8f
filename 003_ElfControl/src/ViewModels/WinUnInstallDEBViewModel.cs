/*
 * View model for uninstalling an app by package name on every device in ElfInfos. UnInstallCommand
 * sends each device, one at a time, a Lua script that calls ipaUninstall with the escaped
 * PackageName. On TouchSprite, the script also shows success or failure on the device for 3
 * seconds.
 */
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ZdfFlatUI;

namespace ElfControl.ViewModels
{
    public class WinUnInstallDEBViewModel : ViewModelBase
    {
        public WinUnInstallDEBViewModel()
        {
            // The second lambda is the can-execute check. The body repeats the same blank check
            // and returns before IsBusy is set.
            UnInstallCommand = new RelayCommand(async () =>
            {
                if (string.IsNullOrWhiteSpace(PackageName)) return;
                IsBusy = true;
                foreach (var elfInfo in ElfInfos)
                {
                    BusyContent = "卸载中 设备名称：" + (elfInfo.DevAlias ?? elfInfo.DevName);

                    if (RuntimeData.SoftType == SoftType.TouchSprite)
                    {
                        await elfInfo.Control.RunLuaContentAsync($"flag = ipaUninstall(\"{EscapeLua(PackageName)}\");if flag == 1 then dialog(\"卸载成功\",3) else dialog(\"卸载失败\",3) end");
                    }
                    else
                    {
                        // For the other kind, no result is shown on the device.
                        await elfInfo.Control.RunLuaContentAsync($"ipaUninstall(\"{EscapeLua(PackageName)}\")");
                    }

                }
                IsBusy = false;
                BusyContent = "卸载中";
                ZMessageBox.Show("卸载完毕");
            }, () =>
            {
                return !string.IsNullOrWhiteSpace(PackageName);
            });
        }


        public List<ElfInfo> ElfInfos { get; set; }

        public string PackageName
        {
            get => GetProperty(() => PackageName);
            set => SetProperty(() => PackageName, value);
        }

        public RelayCommand UnInstallCommand { get; set; }

        /// <summary>
        /// Backslashes are escaped before double quotes, so the name stays one Lua string literal:
        /// a"b becomes a\"b.
        /// </summary>
        private static string EscapeLua(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }

}
