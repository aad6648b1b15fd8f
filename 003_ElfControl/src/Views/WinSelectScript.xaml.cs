using System.Linq;
using ElfControl.Entitys;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 从脚本列表中选择一个脚本，当前关联的脚本预先选中
/// </summary>
public partial class WinSelectScript : ZWindow
{
    public WinSelectScript(string scriptId)
    {
        InitializeComponent();
        ListScripts.ItemsSource = RuntimeData.Scripts;
        ListScripts.SelectedItem = RuntimeData.Scripts.FirstOrDefault(x => x.Id == scriptId);
    }

    public ElfScript SelectedElfScript { get; private set; }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (ListScripts.SelectedItem is not ElfScript script)
        {
            ZMessageBox.Show("请选择脚本");
            return;
        }

        SelectedElfScript = script;
        DialogResult = true;
    }
}
