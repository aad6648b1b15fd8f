/*
 * Window that hands the given device list to its WinFileUploadViewModel right after the view is
 * built.
 */
using System.Collections.Generic;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;

namespace ElfControl.Views;

/// <summary>
/// WinFileUpload.xaml 的交互逻辑
/// </summary>
public partial class WinFileUpload
{
    public WinFileUpload(List<ElfInfo> elfInfos)
    {
        InitializeComponent();
        ((ViewModels.WinFileUploadViewModel) DataContext).ElfInfos = elfInfos;
    }
}
