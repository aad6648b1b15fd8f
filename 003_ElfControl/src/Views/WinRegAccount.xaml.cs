using ElfControl.Data;
using ElfControl.Servers;
using GalvaTro.Wpf.Util.Extensions;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 注册账号：成功后登录窗口填入新账号（RegOkEvent）
/// </summary>
public partial class WinRegAccount : ZWindow
{
    public WinRegAccount()
    {
        InitializeComponent();
    }

    private async void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var account = TxtAccount.Text.Trim();
        if (string.IsNullOrWhiteSpace(account))
        {
            ZMessageBox.Show("请输入账号");
            return;
        }
        if (TxtPassword.Password.Length < 6)
        {
            ZMessageBox.Show("请输入至少6位数密码");
            return;
        }

        var res = await TCPServer.Instance.RegisterAsync(account, TxtPassword.Password);
        if (res.ShowIfFailed()) return;

        ZMessageBox.Show("注册成功");
        this.GetEvent<RegOkEvent>().Publish(account);
        DialogResult = true;
    }
}
