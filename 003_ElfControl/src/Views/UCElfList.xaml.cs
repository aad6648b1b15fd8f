/*
 * Code-behind for the device list, shown both as a data grid and as a mobile-style image view. The
 * constructor hooks custom sorting, restores the bottom division height from the user config,
 * keeps that height saved on resize, and makes both views drag sources. Scrolling decides which
 * device image controls count as visible. Row and tile clicks go through MouseClickHelper. It
 * splits them into a single-click action that toggles IsChecked and runs RowClickCommand, and a
 * double-click action that runs RowDoubleClickCommand.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ElfControl.Controls;
using ElfControl.Controls.DragDrop;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.Providers;
using ElfControl.ViewModels;

namespace ElfControl.Views;

/// <summary>
/// UCElfList.xaml 的交互逻辑
/// </summary>
public partial class UCElfList
{
    public UCElfList()
    {
        InitializeComponent();
        ListGrid.Sorting += ListGrid_Sorting;
        var cfg = this.GetUserConfig();
        // The saved height is applied only when window-location memory is on and the value lies
        // within the row's MinHeight..MaxHeight; otherwise the XAML height stays.
        if (cfg.MemoryWinLocation && cfg.DivisionHeight >= DivisionItem.MinHeight && cfg.DivisionHeight <= DivisionItem.MaxHeight)
        {
            DivisionItem.Height = new GridLength(cfg.DivisionHeight);
        }

        // Each resize of the body writes the current row height back into the config, which the
        // check above reads the next time this view is built.
        DivisionBody.SizeChanged += DivisionBody_SizeChanged;
        // 勾选的设备可拖入分组
        ElfControl.Controls.DragDrop.DragDrop.SetDragHandler(ListGrid, new DefaultDragHandler());
        ElfControl.Controls.DragDrop.DragDrop.SetDragHandler(ViewMobileList, new DefaultDragHandler());
    }

    /// <summary>
    /// 记录窗口底部高度
    /// </summary>
    private void DivisionBody_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        var cfg = this.GetUserConfig();
        if (cfg.MemoryWinLocation)
        {
            cfg.DivisionHeight = DivisionItem.Height.Value;
        }
    }

    // 设备名称、设备别名列自定义排序
    private void ListGrid_Sorting(object? sender, DataGridSortingEventArgs e)
    {
        var column = e.Column;
        var name = column.Header.ToString();
        if (name == "设备名称")
        {
            e.Handled = true;
            // Flips the direction: an unsorted or descending column becomes ascending, an
            // ascending one becomes descending.
            ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
            column.SortDirection = direction;
            // The cast needs the default view of ItemsSource to be a ListCollectionView. Assigning
            // CustomSort makes the comparer drive the order, and other headers fall through
            // unhandled to the grid's built-in sorting.
            var lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ListGrid.ItemsSource);
            lcv.CustomSort = new ElfInfoDevNameComparer(direction);
        }
        else if (name == "设备别名")
        {
            e.Handled = true;
            ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
            column.SortDirection = direction;
            var lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ListGrid.ItemsSource);
            lcv.CustomSort = new ElfInfoDevAliasComparer(direction);
        }
    }

    private void DgElf_LoadingRow(object? sender, DataGridRowEventArgs e)
    {
        // GetIndex is zero-based, so row index 0 gets header 1.
        e.Row.Header = (e.Row.GetIndex() + 1);
    }

    #region 一般方法

    private void View_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        var viewModel = (UCElfListViewModel)DataContext;
        // Walks the whole SourceCollection, not only the filtered view, and skips devices that
        // have no image control.
        foreach (ElfInfo info in viewModel.DisplayElfInfos.SourceCollection)
        {
            //判断控件是否在视窗内，执行显示或隐藏的操作
            if (ElfImageProvider.TryGetElfImage(info, out var ctl))
            {
                // Maps the control's origin into ViewMobileList coordinates, so negative values
                // mean it sits above or left of the viewport.
                var topLeft = ctl.TranslatePoint(new Point(0, 0), ViewMobileList);
                // Visible only when the top-left corner lies inside the list's viewport, origin
                // included.
                ctl.WinVisible = topLeft.X >= 0 && topLeft.Y >= 0 && topLeft.X < ViewMobileList.ActualWidth && topLeft.Y < ViewMobileList.ActualHeight;
            }
        }
    }

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int nVirtKey);

    #endregion

    #region 双击 单击事件

    private void ElfInfoView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        FrameworkElement? fe = (FrameworkElement)sender;
        MouseClickHelper.Down(fe, e, () =>
        {
            // 0x01 is the left-button virtual-key code; GetAsyncKeyState returns a negative short
            // while that key is down, so the single-click action runs only once the button is up.
            if ((GetAsyncKeyState(0x01) >= 0) && fe.DataContext is ElfInfo info)
            {
                UCElfListViewModel vm = (UCElfListViewModel)DataContext;
                // The check state is flipped before the command runs, so RowClickCommand sees the
                // new value.
                info.IsChecked = !info.IsChecked;
                vm.RowClickCommand.Execute(info);
            }
        }, () =>
        {
            if (fe.DataContext is ElfInfo info)
            {
                var vm = (UCElfListViewModel)DataContext;
                vm.RowDoubleClickCommand.Execute(info);
            }
        });
    }

    private void RowLeftDown_OnHandler(object sender, MouseButtonEventArgs e)
    {
        var fe = (FrameworkElement)sender;
        // Selecting a new row already toggles it in the view-model (SelectedElfInfo), so the click
        // below toggles it only when it was selected before.
        var wasSelected = ListGrid.SelectedItem == fe.DataContext;
        // A click on an element tagged "OwnConfig" opens that row's own configuration and marks
        // the event handled, so no click or selection logic follows.
        if (e.OriginalSource != null && (e.OriginalSource as FrameworkElement)?.Tag?.ToString() == "OwnConfig")
        {
            e.Handled = true;
            if (fe.DataContext is ElfInfo row)
            {
                row.OwnConfig();
            }
        }
        else
            MouseClickHelper.Down(fe, e, () =>
            {
                if ((GetAsyncKeyState(0x01) >= 0) && fe.DataContext is ElfInfo info)
                {
                    //批量选中
                    if (ListGrid.SelectedItems.Cast<ElfInfo>().Skip(ListGrid.SelectedItems.Count > 1 || !wasSelected ? 1 : 0).ToArray() is { Length: > 0 } infos)
                    {
                        foreach (ElfInfo i in infos)
                        {
                            i.IsChecked = !i.IsChecked;
                        }
                    }

                    var vm = (UCElfListViewModel)DataContext;
                    // Runs for the clicked row however many rows were toggled above.
                    vm.RowClickCommand.Execute(info);
                }
            }, () =>
            {
                if (fe.DataContext is ElfInfo info)
                {
                    var vm = (UCElfListViewModel)DataContext;
                    vm.RowDoubleClickCommand.Execute(info);
                }
            });
    }

    #endregion
}
