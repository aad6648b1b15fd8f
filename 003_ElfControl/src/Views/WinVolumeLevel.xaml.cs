/*
 * Dialog that returns the slider value divided by 100 in VolumeLevel, so a slider value of 30
 * gives 0.3.
 */
using System.Windows;

namespace ElfControl.Views;

/// <summary>
/// WinVolumeLevel.xaml 的交互逻辑
/// </summary>
public partial class WinVolumeLevel
{
    public double VolumeLevel { get; private set; }
    public WinVolumeLevel()
    {
        InitializeComponent();
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        VolumeLevel = Slider.Value / 100;
        DialogResult = true;
    }
}
