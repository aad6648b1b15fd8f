using System;
using System.Collections.Generic;
using ElfControl.ViewModels;
using ElfControl.Entitys;
using System.Windows;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 大文件上传
/// </summary>
public partial class WinBigFileUpload : ZWindow
{
    public static Window ThisWindow;

    public WinBigFileUpload(Func<List<ElfInfo>> func)
    {
        InitializeComponent();
        ((WinBigFileUploadViewModel)DataContext).GetElfInfoFunc = func;
    }

    protected override void OnClosed(EventArgs e)
    {
        ((WinBigFileUploadViewModel)DataContext).OnViewUnloaded();
        // Clearing the static lets the next Show build a fresh window instead of reusing a closed
        // one.
        ThisWindow = null;
    }

    /// <summary>
    /// Only one upload window exists at a time. A later Show reuses it, so its func is ignored
    /// until that window closes.
    /// </summary>
    public static void Show(Func<List<ElfInfo>> func)
    {
        if (ThisWindow == null)
        {
            ThisWindow = new WinBigFileUpload(func);
        }
        ThisWindow.Show();
    }
}
