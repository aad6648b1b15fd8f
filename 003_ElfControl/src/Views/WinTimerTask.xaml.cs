using ElfControl.Entitys;
using Prism.Ioc;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using ZdfFlatUI;
using GalvaTro.Models.Datas;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// 定时任务
/// </summary>
public partial class WinTimerTask : ZWindow
{
    public WinTimerTask()
    {
        InitializeComponent();
    }

    private void DgElf_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        e.Row.Header = e.Row.GetIndex() + 1;
    }

    /// <summary>
    /// 开启定时任务
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CheckIsOpen_OnClick(object sender, RoutedEventArgs e)
    {
        var checkBox = (System.Windows.Controls.Primitives.ToggleButton)sender;
        var task = (TimerTask)checkBox.DataContext;
        // IsChecked is bound OneWay, so this handler copies the new state to the task and saves
        // it. An indeterminate state counts as off.
        task.IsOpen = checkBox.IsChecked.GetValueOrDefault();
        SingleInstance<TimerTaskProvider>.Instance.Update(task);
    }
}
