using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// 加载中...
/// </summary>
public partial class WinLoading : ZWindow
{
    private System.Threading.CancellationTokenSource _tokenSource;
    public WinLoading()
    {
        InitializeComponent();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing the window cancels the supplied token, if any, so func can stop early.
        _tokenSource?.Cancel();
        base.OnClosing(e);
    }

    public static async Task Run(string title, Func<Task> func, System.Threading.CancellationTokenSource tokenSource = null)
    {
        var loading = new WinLoading { Indicator = { Text = title }, _tokenSource = tokenSource };
        loading.Show();
        var startTime = DateTime.Now;
        try
        {
            // Exceptions from func are swallowed here, so the caller never sees them.
            await func();
        }
        catch (Exception)
        {
            // ignored
        }
        // The indicator stays up for at least one second so it does not flash. For example, a 300
        // ms task waits another 700 ms.
        if ((DateTime.Now - startTime).TotalSeconds < 1)
        {
            await Task.Delay(1000 - (int)(DateTime.Now - startTime).TotalMilliseconds);
        }
        loading.Close();
    }
}
