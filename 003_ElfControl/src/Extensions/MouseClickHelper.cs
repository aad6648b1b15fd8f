using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ElfControl.Extensions
{
    /// <summary>
    /// Tells a single click from a double click on an element: the click runs once the double-click
    /// time has passed with no second click; a second click cancels it and runs the double click.
    /// </summary>
    public static class MouseClickHelper
    {
        private static DispatcherTimer _timer;

        public static void Down(FrameworkElement element, MouseButtonEventArgs e, Action click, Action doubleClick)
        {
            _timer?.Stop();
            if (e.ClickCount >= 2)
            {
                doubleClick?.Invoke();
                return;
            }
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime), DispatcherPriority.Input,
                (s, a) =>
                {
                    ((DispatcherTimer)s).Stop();
                    click?.Invoke();
                }, element.Dispatcher);
            _timer.Start();
        }
    }
}
