using System.Collections.Generic;
using ElfControl.Entitys;
using ElfControl.ViewModels;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 安装 DEB
/// </summary>
public partial class WinInstallDEB : ZWindow
{
    public WinInstallDEB(List<ElfInfo> elfInfos)
    {
        // The view model exists only after InitializeComponent, so ElfInfos is assigned
        // afterwards.
        InitializeComponent();
        ((WinInstallDEBViewModel)DataContext).ElfInfos = elfInfos;
    }
}
