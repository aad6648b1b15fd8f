using System.Collections.Generic;
using ElfControl.Entitys;
using ElfControl.ViewModels;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 卸载 DEB
/// </summary>
public partial class WinUnInstallDEB : ZWindow
{
    public WinUnInstallDEB(List<ElfInfo> elfInfos)
    {
        // InitializeComponent creates the auto-wired view model, so ElfInfos can only be set after
        // it.
        InitializeComponent();
        ((WinUnInstallDEBViewModel)DataContext).ElfInfos = elfInfos;
    }
}
