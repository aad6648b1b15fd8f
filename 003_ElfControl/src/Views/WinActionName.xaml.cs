/*
 * Dialog that names a recorded list of script actions and saves it through the shared
 * ScriptActionProvider instance. The constructor keeps the list, and Ok_Click checks and trims the
 * name, rejects a name already stored, adds a timestamped ScriptActions entry and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using GalvaTro.Models.Datas;
using ElfControl.Entitys;
using ElfControl.Providers;
using ZdfFlatUI;
using DateTime = System.DateTime;

namespace ElfControl.Views;

/// <summary>
/// WinActionName.xaml 的交互逻辑
/// </summary>
public partial class WinActionName
{
    private readonly List<ScriptAction> _actions;

    public WinActionName(List<ScriptAction> actions)
    {
        _actions = actions;
        InitializeComponent();
    }

    private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtName.Text))
        {
            ZMessageBox.Show("请输入有效的名称！");
            return;
        }

        // The trimmed text is written back so that the duplicate check and the stored name both
        // use it.
        TxtName.Text = TxtName.Text.Trim();

        if (SingleInstance<ScriptActionProvider>.Instance.Exists(x => x.Name == TxtName.Text))
        {
            ZMessageBox.Show(TxtName.Text + "已经存在，请换一个名字！");
            return;
        }

        SingleInstance<ScriptActionProvider>.Instance.Add(new ScriptActions
        {
            DateTime = DateTime.Now,
            Name = TxtName.Text,
            Actions = _actions,
        });

        DialogResult = true;
    }
}
