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
        /// On .NET Framework, Process.Start with a bare address uses the shell, so every handler
        /// here opens its page in the default browser.
        /// </summary>
        private void TouchElfMZ_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("http://ask.touchelf.net/docs/index");
        }

        private void TouchSpriteGF_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.touchsprite.com");
        }

        private void TouchElfGF_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.touchelf.com");
        }

        private void TouchSpriteMZ_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.touchsprite.com/proclaim");
        }

        private void EasyClickGF_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://ieasyclick.com");
        }

        private void EasyClickMZ_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://ieasyclick.com/iosdocs/zh-cn/declare");
        }
    }
}
