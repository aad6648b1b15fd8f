/*
 * Script window that records in a static IsOpen flag whether an instance is open, gives an IWindow
 * view model a reference to itself, and opens a help page in the default browser, picking the page
 * by RuntimeData.SoftType.
 */
using System.Diagnostics;
using GalvaTro.Models.Datas;
using GalvaTro.Wpf.Util.Mvvm;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// WinTempScript.xaml 的交互逻辑
/// </summary>
public partial class WinTempScript
{
    public static bool IsOpen { get; private set; }

    public WinTempScript()
    {
        InitializeComponent();
        Closed += WinTempScript_Closed;
        // IsOpen turns true when the window is constructed, not when it is shown, and back to
        // false on Closed.
        IsOpen = true;
        if (DataContext is IWindow win)
            win.Window = this;
    }

    private void WinTempScript_Closed(object sender, System.EventArgs e)
    {
        IsOpen = false;
    }

    private void HyperlinkDoc_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (RuntimeData.SoftType == SoftType.TouchSprite)
            Process.Start(new ProcessStartInfo("https://helpdoc.touchsprite.com/") { UseShellExecute = true });
        else
            Process.Start(new ProcessStartInfo("http://ask.touchelf.net/docs/touchelfUse") { UseShellExecute = true });
    }
}
