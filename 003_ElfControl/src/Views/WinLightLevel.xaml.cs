/*
 * Dialog that returns the slider value divided by 100 in LightLevel, so a slider value of 50 gives
 * 0.5.
 */
using System.Windows;

namespace ElfControl.Views;

/// <summary>
/// WinLightLevel.xaml 的交互逻辑
/// </summary>
public partial class WinLightLevel
{
    public double LightLevel { get; private set; }
    public WinLightLevel()
    {
        InitializeComponent();
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        LightLevel = Slider.Value / 100;
        DialogResult = true;
    }
}
