using System.ComponentModel;
using ElfControl.Extensions;
using ZdfFlatUI;
using System.Windows;

namespace ElfControl.Views;

/// <summary>
/// 免责声明窗口
/// </summary>
public partial class WinDisclaimer : ZWindow
{
    public WinDisclaimer()
    {
        InitializeComponent();
        Loaded += WinDisclaimer_Loaded;
    }

    private void WinDisclaimer_Loaded(object sender, RoutedEventArgs e)
    {
        RuntimeData.IsShowDisclaimer = true;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        RuntimeData.IsShowDisclaimer = false;
    }

    private void ButtonAgree_Click(object sender, RoutedEventArgs e)
    {
        // Close runs OnClosing first, so IsShowDisclaimer is already false before the main window
        // appears.
        Close();
        if (Application.Current.MainWindow != null)
        {
            var userConfig = this.GetUserConfig();
            // Saved geometry is applied only when remembering is enabled and all four values are
            // positive. Otherwise the window is only centred horizontally at its current width.
            if (userConfig.MemoryWinLocation && userConfig.WinLeft > 0 && userConfig.WinTop > 0 && userConfig.WinWidth > 0 && userConfig.WinHeight > 0)
            {
                Application.Current.MainWindow.Left = userConfig.WinLeft;
                Application.Current.MainWindow.Top = userConfig.WinTop;
                Application.Current.MainWindow.Width = userConfig.WinWidth;
                Application.Current.MainWindow.Height = userConfig.WinHeight;
            }
            else
            {
                Application.Current.MainWindow.Left = (SystemParameters.PrimaryScreenWidth - Application.Current.MainWindow.Width) / 2;
            }
            Application.Current.MainWindow.Visibility = Visibility.Visible;
            Application.Current.MainWindow.Show();

            if (!string.IsNullOrWhiteSpace(RuntimeData.SoftInfo.StartupPrompt))
            {
                ZMessageBox.Show(Application.Current.MainWindow, RuntimeData.SoftInfo.StartupPrompt, "温馨提示");
            }
        }
    }

    private void ButtonRefuse_Click(object sender, RoutedEventArgs e)
    {
        // Refusing ends the whole process with exit code 0.
        System.Environment.Exit(0);
    }
}
