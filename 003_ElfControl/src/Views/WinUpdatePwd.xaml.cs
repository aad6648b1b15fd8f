using ElfControl.Servers;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 修改当前账号的密码
/// </summary>
public partial class WinUpdatePwd : ZWindow
{
    public WinUpdatePwd()
    {
        InitializeComponent();
    }

    private async void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (TxtNewPassword.Password.Length < 6)
        {
            ZMessageBox.Show("请输入至少6位数密码");
            return;
        }

        var res = await TCPServer.Instance.UpdatePasswordAsync(RuntimeData.CurrentUser.Account, TxtPassword.Password,
            TxtNewPassword.Password);
        if (res.ShowIfFailed()) return;

        RuntimeData.CurrentUser.Password = TxtNewPassword.Password;
        ZMessageBox.Show("修改成功");
        DialogResult = true;
    }
}
