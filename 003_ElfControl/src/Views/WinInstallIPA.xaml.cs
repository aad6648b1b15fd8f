/*
 * Window that hands the given device list to its WinInstallIPAViewModel right after the view is
 * built.
 */
using System.Collections.Generic;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;

namespace ElfControl.Views;

/// <summary>
/// WinInstallIPA.xaml 的交互逻辑
/// </summary>
public partial class WinInstallIPA
{
    public WinInstallIPA(List<ElfInfo> elfInfos)
    {
        InitializeComponent();
        ((ViewModels.WinInstallIPAViewModel) DataContext).ElfInfos = elfInfos;
    }
}
