/*
 * Window for browsing and uploading files on one device, with the work done by its
 * WinFileManageViewModel. The constructor hands over the ElfInfo, and the root listing loads only
 * once the window has loaded. Double-clicking an item runs FileItemCommand on it, and dropping one
 * file uploads it.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElfControl.ViewModels;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;
using ZdfFlatUI;
using DragEventArgs = System.Windows.DragEventArgs;
using ListView = System.Windows.Controls.ListView;

namespace ElfControl.Views;

/// <summary>
/// WinFileManage.xaml 的交互逻辑
/// </summary>
public partial class WinFileManage
{
    public WinFileManage(ElfInfo info)
    {
        InitializeComponent();
        // The alias is shown when set, otherwise the device name.
        Title += " 设备：" + (info.DevAlias ?? info.DevName);
        ((WinFileManageViewModel) DataContext).ElfInfo = info;
        Loaded += WinFileManage_Loaded;
    }

    private void WinFileManage_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = (WinFileManageViewModel) DataContext;
        vm.RefreshRoot();
    }


    private void OnListViewItemDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var vm = DataContext as WinFileManageViewModel;
        vm.FileItemCommand.Execute((MenuInfo) ((ListViewItem) sender).DataContext);
    }

    private void ListView_DragOver(object sender, DragEventArgs e)
    {
        var fileNames = (string[]) e.Data.GetData(DataFormats.FileDrop);

        // Refuses the drag unless the data is a file list with at most one path that names an
        // existing file (a folder fails File.Exists) and is not a .lnk shortcut.
        if (fileNames is not {Length: <= 1} || !File.Exists(fileNames[0]) || fileNames[0].EndsWith(".lnk"))
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
    }


    private async void ListView_Drop(object sender, DragEventArgs e)
    {
        var files = (string[]) e.Data.GetData(DataFormats.FileDrop);

        if (files is null || files.Length != 1) return;

        var model = (WinFileManageViewModel) DataContext;

        await model.UploadFile(files[0]);
    }
}
