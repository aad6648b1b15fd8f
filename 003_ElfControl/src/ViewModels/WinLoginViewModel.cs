/*
 * Runs the login window: it loads the remembered login settings from the app config, checks the
 * typed credentials, and sends them to TCPServer together with the machine UUID. On a refusal, the
 * text of the server's message decides what happens next: a recharge dialog, a self-service device
 * unbind, or just a message. On success it saves the settings and publishes
 * LoginResultEvent(true). A RegOkEvent subscription puts a newly registered account name into the
 * form. The class also holds a WMI graphics-adapter check.
 */
using GalvaTro.Models.Users;
using GalvaTro.Util.Extensions;
using GalvaTro.Wpf.Util.Extensions;
using GalvaTro.Wpf.Util.Windows;
using ElfControl.Data;
using ElfControl.Extensions;
using ElfControl.Servers;
using ElfControl.Views;
using Prism.Commands;
using Prism.Events;
using System;
using System.Management;
using System.Windows;
using ZdfFlatUI;

namespace ElfControl.ViewModels;

public class WinLoginViewModel : GalvaTro.Wpf.Util.Mvvm.BindableBase
{
    public WinLoginViewModel()
    {
        Password = string.Empty;
        // Password is set before the design-mode return so the designer binds a non-null string;
        // in the designer no config is read and neither command is created.
        if (this.IsInDesignMode()) return;

        IsRemember = this.GetAppConfig().IsLoginRemember;
        IsGPU = this.GetAppConfig().IsGPU;
        // Stored account and password are loaded only when the remember flag is set in config.
        if (IsRemember)
        {
            Account = this.GetAppConfig().Account;
            Password = this.GetAppConfig().Password;
        }
        RegisterCommand = new DelegateCommand(() => WindowEx.ShowOwnerDialog(new WinRegAccount()));
        LoginCommand = new DelegateCommand(async () =>
        {
            if (string.IsNullOrWhiteSpace(Account))
            {
                ZMessageBox.Show("请输入账号");
                return;
            }
            // Any password shorter than 6 characters is rejected before the network call, so
            // "12345" never reaches the server.
            if (string.IsNullOrWhiteSpace(Password) || Password.Length < 6)
            {
                ZMessageBox.Show("请输入至少6位数密码");
                return;
            }

            try
            {
                IsBusy = true;
                // A null response is reported as an unknown network error, the same as a thrown
                // exception below.
                var res = await TCPServer.Instance.LoginAsync(Account, Password, Computer.GetUUID());
                if (res == null)
                {
                    ZMessageBox.Show("网络出现未知错误，请联系管理员");
                    return;
                }

                if (res.Code != 0)
                {
                    ZMessageBox.Show(res.Msg);
                    // The follow-up is picked by substring matching on the server message. For
                    // expired time or recharge, CurrentUser is given only the Account so the
                    // recharge window knows which account to top up.
                    if (res.Msg.Contains("时间结束") || res.Msg.Contains("充值"))
                    {
                        RuntimeData.CurrentUser = new UserData { Account = Account };
                        WindowEx.ShowOwnerDialog(new WinRecharge());
                    }
                    else if (res.Msg.Contains("在绑定的设备"))
                    {
                        // When the account is bound to another device, the user may unbind after
                        // confirming; only Data == true counts as success, and a null reply is
                        // treated as failure. Either way the user must press login again.
                        if (ZMessageBox.Show(Application.Current.MainWindow, "是否解绑重新绑定新的设备？(3天内只允许解绑1次)", "自助解绑", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var okRes = await TCPServer.Instance.UnBinding(Account, Password);
                            if (okRes?.Data == true)
                            {
                                ZMessageBox.Show("解绑成功，请重新登录");
                            }
                            else
                            {
                                ZMessageBox.Show("解绑失败，过于频繁或其他网络因素");
                            }
                        }
                    }
                }
                else
                {

                    // Code 0 means success. The password is kept in config only when remembering,
                    // otherwise it is cleared to null. res.Data becomes the user Id, and
                    // subscribers learn of the login through LoginResultEvent.
                    this.GetAppConfig().IsLoginRemember = IsRemember;
                    this.GetAppConfig().Account = Account;
                    this.GetAppConfig().Password = IsRemember ? Password : null;
                    RuntimeData.CurrentUser = new UserData { Id = res.Data, Account = Account, Password = Password };
                    this.GetEvent<LoginResultEvent>().Publish(true);
                }
            }
            catch (Exception)
            {
                ZMessageBox.Show("网络出现未知错误，请联系管理员");
            }
            finally
            {
                // The early returns inside try still pass through finally, so IsBusy is cleared on
                // every path.
                IsBusy = false;
            }

        });

        // After registration the new user name is filled in and the password is emptied for fresh
        // entry.
        this.GetEvent<RegOkEvent>().Subscribe(userName =>
        {
            Account = userName;
            Password = "";
        });
    }

    public bool IsBusy
    {
        get => GetProperty(() => IsBusy);
        set => SetProperty(() => IsBusy, value);
    }

    public bool IsRemember
    {
        get => GetProperty(() => IsRemember);
        // The change callback writes the flag to config at once, so toggling it persists even
        // without a successful login.
        set => SetProperty(() => IsRemember, value, () => this.GetAppConfig().IsLoginRemember = IsRemember);
    }

    public bool IsGPU
    {
        get => GetProperty(() => IsGPU);
        set => SetProperty(() => IsGPU, value, () => this.GetAppConfig().IsGPU = IsGPU);
    }

    public string Account
    {
        get => GetProperty(() => Account);
        set => SetProperty(() => Account, value);
    }
    public string Password
    {
        get => GetProperty(() => Password);
        set => SetProperty(() => Password, value);
    }

    public DelegateCommand LoginCommand { get; }

    public DelegateCommand RegisterCommand { get; }

    /// <summary>
    /// 检查是否有显卡
    /// </summary>
    /// <returns></returns>
    private bool IsHasGPU()
    {
        try
        {
            // Returns false as soon as any adapter has a missing or non-numeric AdapterRAM, a null
            // Name, or a name containing vmware, vbox, virtual or qemu. It returns true only when
            // every adapter passes, which includes the case of no adapters. WMI exceptions are
            // logged and yield false.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_VideoController");
            foreach (ManagementObject obj in searcher.Get())
            {
                var adapterRAM = obj["AdapterRAM"];
                if (!(adapterRAM != null && !string.IsNullOrEmpty(adapterRAM.ToString()) && long.TryParse(adapterRAM.ToString(), out _)))
                {
                    return false;
                }
                var name = obj["Name"];
                if (name == null)
                {
                    return false;
                }

                var videoCardDescription = name.ToString().ToLower(); // 转换为小写以便于比较

                if (videoCardDescription.Contains("vmware") || videoCardDescription.Contains("vbox") || videoCardDescription.Contains("virtual") || videoCardDescription.Contains("qemu"))
                {
                    return false;
                }
            }
            return true;
        }
        catch (Exception e)
        {
            this.LogDebug(e.Message);
            return false;
        }

    }
}
