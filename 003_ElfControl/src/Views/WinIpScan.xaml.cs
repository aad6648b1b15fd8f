/*
 * Window that scans the IP patterns entered one per line with ElfFindServer.ScanIp.
 * BtnScan_OnClick validates the input, saves it to the user config for next time, shows scan
 * progress in the busy indicator and closes the window when the scan ends. Closing the window
 * cancels the scan through the shared token source.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using GalvaTro.Models.Datas;
using ElfControl.Providers;
using ElfControl.Servers;
using GalvaTro.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// WinIpScan.xaml 的交互逻辑
/// </summary>
public partial class WinIpScan
{
    private CancellationTokenSource _source;

    public WinIpScan()
    {
        InitializeComponent();
        txtIps.Text = this.GetUserConfig().Ips ?? "192.168.1.*" + Environment.NewLine + "192.168.0.*";
    }

    private string[] ParseIps()
    {
        if (string.IsNullOrWhiteSpace(txtIps.Text))
        {
            ZMessageBox.Show("ip输入有误");
            return null;
        }

        var ips = txtIps.Text.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (var ip in ips)
        {
            if (ip.Replace("*", "0").IsIP()) continue;

            ZMessageBox.Show("ip输入有误");
            return null;
        }

        return ips;
    }

    private async void BtnScan_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            Indicator.IsBusy = true;
            Indicator.Text = "请耐心等待";
            var ips = ParseIps();
            if (ips == null || ips.Length == 0) return;

            this.GetUserConfig().Ips = txtIps.Text;

            _source = new CancellationTokenSource();
            await ElfFindServer.ScanIp(ips, log =>
            {
                // Progress text is marshalled to the UI thread before it touches the indicator.
                Dispatcher.Invoke(() => { Indicator.Text = log; });
            }, _source.Token);
            Close();
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.Message);
        }
        finally
        {
            Indicator.IsBusy = false;
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        _source?.Cancel();
        base.OnClosing(e);
    }
}
