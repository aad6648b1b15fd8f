using System;
using System.Windows.Controls;
using ElfControl.Entitys;
using ZdfFlatUI;
using GalvaTro.Models.Datas;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// 脚本名称
/// </summary>
public partial class WinScriptName : ZWindow
{
    public WinScriptName()
    {
        InitializeComponent();
    }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtName.Text))
        {
            ZMessageBox.Show("请输入有效的名称！");
            return;
        }

        // The trimmed name is written back, so the duplicate check and the stored script both use
        // it.
        TxtName.Text = TxtName.Text.Trim();

        if (SingleInstance<TempScriptProvider>.Instance.Exists(x => x.Name == TxtName.Text))
        {
            ZMessageBox.Show(TxtName.Text + "已经存在，请换一个名字！");
            return;
        }

        // A new script starts with empty content, stamped with the current local time.
        SingleInstance<TempScriptProvider>.Instance.Add(new TempScript
        {
            DateTime = DateTime.Now,
            Name = TxtName.Text,
            Content = ""
        });

        DialogResult = true;
    }
}
