using ElfControl.Entitys;
using System;
using System.Linq;
using System.Windows.Controls;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 分组管理
/// </summary>
public partial class WinGroupManage : ZWindow
{
    public WinGroupManage()
    {
        InitializeComponent();
        // Only custom groups are listed, and only those with no script or a script of the current
        // SoftType. The list holds the same group objects, so a tick edits the group itself.
        ListGrid.ItemsSource = RuntimeData.GroupInfos.Where(x => x.Type == GroupType.Custom && (!(x.Script is { SoftType: var softType } && softType != RuntimeData.SoftType) || x.Script == null)).ToList();
    }

    private void DgElf_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // Row headers are 1-based.
        e.Row.Header = e.Row.GetIndex() + 1;
    }
}
