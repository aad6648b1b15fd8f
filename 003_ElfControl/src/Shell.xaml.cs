/*
 * Hosts the main window. The constructor sets the title and light theme and binds MainBusyEvent to
 * the busy indicator and a cancel button. The first Loaded moves the window off-screen, shows
 * WinDisclaimer and waits for GetSessionEvent. InitData runs once when that event arrives: it
 * initializes RuntimeData for the saved platform, registers the UCHome and UCBottom views and
 * reveals the platform selector. Selector_OnSelectionChanged switches the platform after
 * confirmation, and uses moreOnTitlePanel.Tag as a one-shot flag so its own rollback of the
 * selection is not taken as a new switch. Closing asks for confirmation, saves window placement
 * and app data, then ends the process.
 */
using System;
using System.Media;
using System.Windows;
using GalvaTro.Models.Users;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Extensions;
using ElfControl.Entitys;
using ElfControl.PaddleOCR;
using ElfControl.Properties;
using ElfControl.Views;
using Microsoft.WindowsAPICodePack.Dialogs;
using Prism.Events;
using Prism.Regions;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using GalvaTro.Util;
using ElfControl.ViewModels;
using Forms = System.Windows.Forms;

namespace ElfControl
{
    /// <summary>
    /// Shell.xaml 的交互逻辑
    /// </summary>
    public partial class Shell
    {
        private readonly IRegionManager _regionManager;
        private bool _loaded = false;

        

        public Shell(IRegionManager regionManager)
        {
            _regionManager = regionManager;

            InitializeComponent();

            Title = RuntimeData.SoftName + " " + RuntimeData.Version;
            ZdfFlatUI.Utils.PaletteHelper.SetLightDarkTheme(false);

            #region 全局忙碌状态设置和取消事件绑定

            // Runs on the UI thread for every MainBusyEvent and copies the whole payload onto
            // Indicator; the cancel button is shown only when the payload allows cancelling and
            // also carries a token source.
            this.GetEvent<MainBusyEvent>().Subscribe((b) =>
            {
                this.Indicator.IsBusy = b.IsBusy;
                this.Indicator.Text = b.BusyContent;
                this.Indicator.IsProgress = b.IsProgress;
                this.Indicator.Minimum = b.Minimum;
                this.Indicator.Maximum = b.Maximum;
                this.Indicator.Value = b.Value;

                if (b.IsCanCancel && b.TokenSource != null)
                {
                    this.BtnCancel.Visibility = Visibility.Visible;
                    if (CancelRoutedEvent != null)
                    {
                        // Detaching the handler left by an earlier payload means a click cancels
                        // only the current token source, not every earlier one as well.
                        this.BtnCancel.Click -= CancelRoutedEvent;
                    }

                    // Hides the button at once after cancelling, but clears the busy state only
                    // after a one second delay.
                    CancelRoutedEvent = async (s, e) =>
                    {
                        b.TokenSource.Cancel();

                        this.BtnCancel.Visibility = Visibility.Collapsed;
                        await Task.Delay(1000);
                        this.Indicator.IsBusy = false;
                    };
                    BtnCancel.Click += CancelRoutedEvent;
                }
                else
                {
                    this.BtnCancel.Visibility = Visibility.Collapsed;
                }
            }, ThreadOption.UIThread);

            #endregion

            this.Loaded += Shell_Loaded;
            this.Closing += Shell_Closing;
        }

        /// <summary>
        /// Keeps the last cancel handler attached to BtnCancel so it can be detached when the next
        /// cancellable payload arrives.
        /// </summary>
        private event RoutedEventHandler CancelRoutedEvent;


        #region 事件

        private void Shell_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Places the window far outside any visible screen area.
            Left = -90000;

            // Detaches itself so this setup runs only on the first Loaded.
            this.Loaded -= Shell_Loaded;

            this.GetEvent<GetSessionEvent>().Subscribe(InitData, ThreadOption.UIThread); //在子界面程序初始化完成后，触发此事件获取基础数据
            // The indicator stays busy until InitData clears it.
            Indicator.IsBusy = true;
            // Until this flag is set, Selector_OnSelectionChanged ignores every selection change.
            _loaded = true;

            new WinDisclaimer().Show();
        }

        private void Shell_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var result = ZdfFlatUI.ZMessageBox.Show(this, "是否退出应用?", "提示", MessageBoxButton.YesNo);
            // Any answer but Yes cancels the close, and nothing is saved.
            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true;

                return;
            }

            var config = this.GetUserConfig();
            // Placement is stored only in the normal window state. A Left or Top of zero or less
            // keeps the previously stored value, while width and height are always taken. For
            // example, Left -8 and Top 40 update only WinTop.
            if (config.MemoryWinLocation && this.WindowState == WindowState.Normal)
            {
                //记录窗口的位置
                if (this.Left > 0)
                {
                    config.WinLeft = this.Left;
                }

                if (this.Top > 0)
                {
                    config.WinTop = this.Top;
                }

                config.WinWidth = this.Width;
                config.WinHeight = this.Height;
            }

            // Shutdown runs in this order: stop the process, RuntimeData.AppExit, save data,
            // dispose OCR, then Environment.Exit(-1) ends the process with exit code -1.
            UCToolUsbDebViewModel.StopProcess();
            RuntimeData.AppExit();

            App.SaveData();

            OCR.Dispose();

            Environment.Exit(-1);
        }

        private async void InitData(UserSession session)
        {
            // Unsubscribing first stops later GetSessionEvent publications from running the
            // initialization again.
            this.GetEvent<GetSessionEvent>().Unsubscribe(InitData);

            // PlatformIndex is cast straight to SoftType, so a stored 1 selects the enum member
            // whose value is 1.
            RuntimeData.SoftType = (SoftType)this.GetUserConfig().PlatformIndex;

            await RuntimeData.AppInit();

            // The views are registered only after AppInit has completed.
            _regionManager.RegisterViewWithRegion("UCHome", typeof(UCHome));
            _regionManager.RegisterViewWithRegion("UCBottom", typeof(UCBottom));

            Indicator.IsBusy = false;
            // An empty or whitespace LocalIp is filled with the detected address and kept in the
            // user config.
            if (string.IsNullOrWhiteSpace(this.GetUserConfig().LocalIp))
            {
                this.GetUserConfig().LocalIp = LocalIpHelper.GetLocalIPAddress();
            }

            this.moreOnTitlePanel.SelectedIndex = this.GetUserConfig().PlatformIndex;
            this.moreOnTitlePanel.Visibility = Visibility.Visible;
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_loaded)
            {
                // A "cancel" tag marks the change made by the rollback below; it is cleared and
                // ignored, so no second prompt appears.
                if (moreOnTitlePanel.Tag?.ToString() == "cancel")
                {
                    moreOnTitlePanel.Tag = null;
                    return;
                }

                var softtype = RuntimeData.SoftType;
                var newtype = (SoftType)((ZdfFlatUI.SegmentControl) sender).SelectedIndex;
                // While RuntimeData.IsShowDisclaimer is true, the || short-circuits and the switch
                // is applied without a prompt.
                if (RuntimeData.IsShowDisclaimer || ZdfFlatUI.ZMessageBox.Show(this, "是否切换" + newtype.GetDescription() + "平台?", "提示",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RuntimeData.SoftType = (SoftType) ((ZdfFlatUI.SegmentControl) sender).SelectedIndex;
                    // Subscribers to SoftTypeChangedEvent are notified before the new index is
                    // written to the user config.
                    this.GetEvent<SoftTypeChangedEvent>().Publish(RuntimeData.SoftType);

                    this.GetUserConfig().PlatformIndex = (int) RuntimeData.SoftType;

                    //关闭其他子窗口
                    foreach (Window window in System.Windows.Application.Current.Windows)
                    {
                        // Every open window except the main window and any WinDisclaimer is
                        // closed.
                        if (window != System.Windows.Application.Current.MainWindow)
                        {
                            if (window?.GetType() != typeof(WinDisclaimer))
                            {
                                window?.Close();
                            }
                        }
                    }
                }
                else
                {
                    // Declining restores the previous selection, for example going from 0 to 2 and
                    // answering No sets the tag and puts index 0 back. The tag makes the change
                    // event this raises a no-op.
                    moreOnTitlePanel.Tag = "cancel";
                    moreOnTitlePanel.SelectedIndex = (int) softtype;
                }
            }
        }

        #endregion

       
    }
}
