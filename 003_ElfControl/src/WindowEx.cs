/*
 * Extension methods for showing windows and checking server replies. ShowEx brings the main window
 * back to the front when the shown window closes. The ShowOwnerDialog overloads open modal dialogs
 * centered on the main window or a given owner, and the parameterless one carries over topmost
 * status. ShowIfFailed shows a message for null or non-zero-code responses and reports whether the
 * response failed.
 */
using System;
using System.Windows;

namespace ElfControl
{
    /// <summary>
    /// 窗口显示拓展
    /// </summary>
    public static class WindowEx
    {
        /// <summary>
        /// 显示窗口，关闭后激活主窗口
        /// </summary>
        public static void ShowEx(this Window window)
        {
            // The handler is removed before it is added, so calling ShowEx again on the same
            // window attaches it only once; removing a handler that is not attached does nothing.
            window.Closed -= ClosedEvent;
            window.Closed += ClosedEvent;
            window.Show();
        }

        private static void ClosedEvent(object sender, EventArgs e)
        {
            Application.Current.MainWindow?.Activate();
        }

        /// <summary>
        /// 以主窗口为所有者显示对话框
        /// </summary>
        public static bool? ShowOwnerDialog(this Window window)
        {
            // If any open window is Topmost, the dialog is made Topmost too so it cannot open
            // behind it.
            bool hasTopmost = false;
            foreach (Window item in Application.Current.Windows)
            {
                if (item.Topmost)
                {
                    hasTopmost = true;
                    break;
                }
            }

            var mainWindow = Application.Current.MainWindow;
            // The main window becomes owner only when it exists and is visible; otherwise the
            // dialog opens without an owner, centered on the screen.
            if (mainWindow != null && mainWindow.IsVisible)
            {
                window.Topmost = hasTopmost;
                window.Owner = mainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                return window.ShowDialog();
            }

            window.Topmost = hasTopmost;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return window.ShowDialog();
        }

        /// <summary>
        /// 以指定窗口为所有者显示对话框
        /// </summary>
        public static bool? ShowOwnerDialog(this Window window, Window owner)
        {
            // Unlike the other overload, this one leaves Topmost unchanged.
            window.Owner = owner;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return window.ShowDialog();
        }

        /// <summary>
        /// 账号服务器的应答：无应答或失败时提示，并返回 true
        /// </summary>
        public static bool ShowIfFailed<T>(this Servers.TcpResponse<T> res)
        {
            // A null reply shows a generic network error and a non-zero Code shows the server's
            // Msg. The method returns true in both cases, so callers can return early; Code 0
            // returns false with no message.
            if (res == null) ZdfFlatUI.ZMessageBox.Show("网络出现未知错误，请联系管理员");
            else if (res.Code != 0) ZdfFlatUI.ZMessageBox.Show(res.Msg);
            return res == null || res.Code != 0;
        }
    }
}
