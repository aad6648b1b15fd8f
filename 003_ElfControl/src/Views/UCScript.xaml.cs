/*
 * Lets a script row toggle auto-update. The toggle's state is copied onto the ElfScript bound to
 * that row, and the script is then handed to the shared ElfScriptProvider to update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZdfFlatUI;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;
using ElfControl.Providers;
using ElfControl.ViewModels;

namespace ElfControl.Views;

/// <summary>
/// UCScript.xaml 的交互逻辑
/// </summary>
public partial class UCScript : UserControl
{
    public UCScript()
    {
        InitializeComponent();
    }

    #region 事件处理

    private void AutoUpdate_OnClick(object sender, RoutedEventArgs e)
    {
        ToggleButton toggle = (ToggleButton)sender;
        ElfScript script = (ElfScript)toggle.DataContext;
        // An indeterminate toggle state (null) is stored as off.
        script.IsAutoUpdate = toggle.IsChecked ?? false;
        SingleInstance<ElfScriptProvider>.Instance.Update(script);
    }

    #endregion
}
