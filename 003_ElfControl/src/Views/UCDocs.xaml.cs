/*
 * Shows a page served from RuntimeData.Ip on port 8888 in WB and sends links that would open a new
 * window to the default browser instead. The first LoadCompleted wires a WebbrowserOnNewWindow to
 * WB, whose BeforeNewWindow calls OnNewWindow_BeforeNewWindow. That handler opens absolute http or
 * https URLs externally and cancels the in-control window for every URL. ShowCommands and the
 * ShellExecute import describe the shell32 function and its show-window values.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using GalvaTro.Wpf.Util;

namespace ElfControl.Views
{
    using System;
    using System.Diagnostics;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Navigation;
    using System.Runtime.InteropServices;
    using GalvaTro.Wpf.Util.Extensions;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Serilog;
    using ElfControl.Data;
    using ElfControl.Entitys;
    using ElfControl.Extensions;
    using ElfControl.ViewModels;
    using MessageBox = System.Windows.Forms.MessageBox;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// UCDocs.xaml 的交互逻辑
    /// </summary>
    public partial class UCDocs : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Ensures the new-window hook is attached once, even though LoadCompleted fires after each
        /// navigation.
        /// </summary>
        private bool _start;

        public UCDocs()
        {
            InitializeComponent();

            // The t query value is taken from DateTime.Now.Ticks, so each construction requests a
            // different URL.
            this.WB.Navigate("http://" + RuntimeData.Ip + ":8888/elf?t=" + DateTime.Now.Ticks);
        }

        private void WB_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (_start == false)
            {
                WebbrowserOnNewWindow eventFire = new WebbrowserOnNewWindow(this.WB);
                eventFire.BeforeNewWindow += new WebbrowserOnNewWindow.OnNewWindow(this.OnNewWindow_BeforeNewWindow);

                _start = true;
            }
        }

        private void OnNewWindow_BeforeNewWindow(WebBrowserUrl2 webBrowserUrl, WebBrowserEvent webBrowserEvent)
        {
            // Relative or malformed addresses and schemes other than http and https, such as file
            // or mailto, are not launched.
            if (Uri.TryCreate(webBrowserUrl.Url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }

            // Cancel is set for every address, launched or not, so no window opens from the
            // control itself.
            webBrowserEvent.cancel = true;
        }


        #region ShellExecute

        /// <summary>
        /// The values follow the Win32 show-window constants, and some names share one: SW_NORMAL
        /// and SW_SHOWNORMAL are both 1, and SW_MAX equals SW_FORCEMINIMIZE at 11.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        /// <summary>
        /// With no CharSet given, strings are marshalled as ANSI and the call binds to the ANSI
        /// entry point ShellExecuteA.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        #endregion
    }
}
