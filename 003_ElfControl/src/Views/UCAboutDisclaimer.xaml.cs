/*
 * Code-behind for UCAboutDisclaimer made only of click handlers, each of which opens one fixed
 * external web page.
 */
namespace ElfControl.Views
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using ElfControl.Entitys;

    /// <summary>
    /// UCAboutDisclaimer.xaml 的交互逻辑
    /// </summary>
    public partial class UCAboutDisclaimer : System.Windows.Controls.UserControl
    {
        public UCAboutDisclaimer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every handler here opens its page in the default browser through the shell.
        /// </summary>
        private void TouchElfMZ_OnClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes Process.Start hand the address to the shell instead of trying
            // to run it as an executable, and on .NET Core it defaults to false.
            Process.Start(new ProcessStartInfo("http://ask.touchelf.net/docs/index") { UseShellExecute = true });
        }

        private void TouchSpriteGF_OnClick(object sender, RoutedEventArgs e)
        {
            // When no handler is registered for the address, Process.Start throws inside this
            // click handler, and nothing here catches it.
            Process.Start(new ProcessStartInfo("https://www.touchsprite.com") { UseShellExecute = true });
        }

        private void TouchElfGF_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://www.touchelf.com") { UseShellExecute = true });
        }

        private void TouchSpriteMZ_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.touchsprite.com/proclaim") { UseShellExecute = true });
        }

        private void EasyClickGF_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://ieasyclick.com") { UseShellExecute = true });
        }

        private void EasyClickMZ_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://ieasyclick.com/iosdocs/zh-cn/declare") { UseShellExecute = true });
        }
    }
}
