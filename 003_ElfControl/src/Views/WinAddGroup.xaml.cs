/*
 * Dialog that asks for a group name, optionally prefilled, and returns it in GroupName with
 * DialogResult true when the trimmed text is 1 to 16 characters long.
 */
using System.Windows;
using System.Windows.Controls;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// WinAddGroup.xaml 的交互逻辑
/// </summary>
public partial class WinAddGroup
{
    public string GroupName { get; private set; }

    public WinAddGroup(string groupName = null, string title = "", string textInput = "")
    {
        InitializeComponent();
        if (groupName != null) TxtGroupName.Text = groupName;
        Title = title;
        TxtGroupName.Title = textInput;
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        // Whitespace-only input trims to length 0 and is rejected, and GroupName stays unset.
        if (TxtGroupName.Text.Trim().Length < 1 || TxtGroupName.Text.Trim().Length > 16)
        {
            ZMessageBox.Show("仅限 1 至 16个字符");
            return;
        }

        GroupName = TxtGroupName.Text.Trim();
        DialogResult = true;
    }
}
