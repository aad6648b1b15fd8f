using System;
using System.Diagnostics;
using System.IO;
using IWshRuntimeLibrary;

namespace ElfControl
{
    public static class ShortCutHelper
    {
        /// <summary>
        /// 在桌面创建本程序的快捷方式，已存在时不再创建
        /// </summary>
        public static void Create()
        {
            var exe = Process.GetCurrentProcess().MainModule?.FileName;
            var link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), RuntimeData.SoftName + ".lnk");
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (exe == null || shellType == null || System.IO.File.Exists(link)) return;

            dynamic shell = Activator.CreateInstance(shellType);
            var shortcut = (IWshShortcut)shell.CreateShortcut(link);
            shortcut.TargetPath = exe;
            shortcut.WorkingDirectory = Path.GetDirectoryName(exe);
            shortcut.Save();
        }
    }
}
