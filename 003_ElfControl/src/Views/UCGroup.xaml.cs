/*
 * Makes each group entry a drop target and hides the context menu for the built-in all-devices
 * group. When a group's Border loads, it gets its own GroupDropHandler, which receives devices
 * dragged from the device list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalvaTro.Models.Datas;
using ElfControl.Controls;
using ElfControl.Controls.DragDrop;
using ElfControl.Entitys;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// UCGroup.xaml 的交互逻辑
/// </summary>
public partial class UCGroup : UserControl
{
    public UCGroup()
    {
        InitializeComponent();
    }

    private void GroupItem_OnLoaded(object sender, RoutedEventArgs e)
    {
        Border dropTarget = (Border)sender;
        ElfControl.Controls.DragDrop.DragDrop.SetDropHandler(dropTarget, new GroupDropHandler());
    }

    private void GroupItem_OnContextMenuOpening(object? sender, ContextMenuEventArgs e)
    {
        var item = ((FrameworkElement)sender!).DataContext;
        // Only a group that is both of System type and has that exact name is matched; setting
        // Handled stops its context menu from opening.
        if (item is GroupInfo { Type: GroupType.System, Name: "全部设备" })
        {
            e.Handled = true;
        }
    }
}
