/*
 * Provides a ping tool. The address comes from four text boxes and is checked with IsIP. It is
 * then pinged three times on a worker thread, and each result is appended to a log that scrolls to
 * its end on every change. The button is disabled while the pings run.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GalvaTro.Util.Extensions;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// UCToolPing.xaml 的交互逻辑
/// </summary>
public partial class UCToolPing : UserControl
{
    public UCToolPing()
    {
        InitializeComponent();
    }

    //这个方法是部分用来在文本框TextBox发生改变的时候处理事件
    private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        var tb = (TitleTextBox)sender;
        tb.ScrollToEnd();
    }

    //这个是处理ping按钮的单击事件
    private async void BtnPing_OnClick(object sender, RoutedEventArgs e)
    {
        var ip = ip1.Text + "." + ip2.Text + "." + ip3.Text + "." + ip4.Text;
        if (!ip.IsIP())
        {
            ZMessageBox.Show("ip输入有误");
            return;
        }

        btnPING.IsEnabled = false;
        TxtLog.Text = "";
        // Ping.Send blocks, so the loop runs via Task.Run, and every log update is marshalled back
        // with Dispatcher.Invoke.
        await Task.Run(() =>
        {
            for (var i = 0; i < 3; ++i)
            {
                Dispatcher.Invoke(() => { TxtLog.Text += "ping " + ip + " ..."; });
                using Ping pingSender = new();
                // The timeout is 3000 ms, so a dead host keeps the loop busy for up to about nine
                // seconds over three attempts.
                var reply = pingSender.Send(ip, 3000);
                Dispatcher.Invoke(() =>
                {
                    // A null reply or any status other than Success is logged as a timeout.
                    if (reply?.Status == IPStatus.Success)
                    {
                        TxtLog.Text += $"  {reply.RoundtripTime}ms\r\n";
                    }
                    else
                    {
                        TxtLog.Text += "   超时\r\n";
                    }
                });
            }
        });
        // After the await, the code resumes on the UI context, so the controls can be touched
        // directly.
        btnPING.IsEnabled = true;
        TxtLog.Text += "ping 结束";
    }
}
