/*
 * Login window that connects to the server when it opens and reacts to LoginResultEvent. A failed
 * connection shuts the application down. A successful login sets IsLogged and runs GoAction, while
 * a failed one closes the window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Servers;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Extensions;

namespace ElfControl.Views;

/// <summary>
/// WinLogin.xaml 的交互逻辑
/// </summary>
public partial class WinLogin
{
    public WinLogin()
    {
        InitializeComponent();

        this.LogDebug("WinLogin InitializeComponent");

        Title = RuntimeData.SoftName + " " + RuntimeData.Version;
        this.GetEvent<LoginResultEvent>().Subscribe(OnLogin);
        // The handler is removed on closing so the event no longer reaches this window.
        Closing += (s, e) => { this.GetEvent<LoginResultEvent>().Unsubscribe(OnLogin); };
        Init();
    }


    private async void Init()
    {
        SoftUpdateServer.UpdateIf(true);
        var connected = await TCPServer.Connect();

        if (!connected)
        {
            this.LogDebug("连接服务器失败");

            ZdfFlatUI.ZMessageBox.Show("连接服务器失败");
            Application.Current.Shutdown();
        }
    }


    public bool IsLogged { get; set; }

    public Action GoAction { get; set; }

    private void OnLogin(bool isOk)
    {
        if (isOk)
        {
            if (this.GetAppConfig().IsGPU)
            {
                // With the GPU option on, rendering is set to the default mode, which uses
                // hardware when it is available.
                RenderOptions.ProcessRenderMode = RenderMode.Default;
            }

            IsLogged = true;
            GoAction?.Invoke();
        }
        else
        {
            Dispatcher.Invoke(Close);
        }
    }
}
