using ElfControl.Servers;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 用充值卡为当前账号充值
/// </summary>
public partial class WinRecharge : ZWindow
{
    public WinRecharge()
    {
        InitializeComponent();
    }

    private async void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtCard.Text))
        {
            ZMessageBox.Show("请输入充值卡号");
            return;
        }

        var res = await TCPServer.Instance.RechargeAsync(RuntimeData.CurrentUser.Account, TxtCard.Text.Trim());
        if (res.ShowIfFailed()) return;

        ZMessageBox.Show("充值成功");
        DialogResult = true;
    }
}
