using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Data;
using ElfControl.Entitys;
using ElfControl.Extensions;
using ElfControl.ViewModels;
using Prism.Events;
using ZdfFlatUI;

namespace ElfControl.Views;

/// <summary>
/// WinMobile.xaml
/// </summary>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class WinMobile : ZWindow
{
    /// <summary>
    /// Builds the control window for one device. The title is bound only when the device has a
    /// non-blank alias or name, and the alias wins when both are set.
    /// </summary>
    public WinMobile(ElfInfo info)
    {
        InitializeComponent();
        Unloaded += ElfMobile_Unloaded;
        
        elfImage.Arg = new ElfImageArg()
        {
            ElfInfo   = info,
            Mode      = ImageMode.Control,
        };
        
        // Group may be null, which leaves the control's default direction. Any direction other
        // than HomeDown opens at the landscape size 662x453.
        if (info.Group != null) elfImage.ScreenDirection = (ScreenDirection)info.Group.ScreenDirection;
        if (elfImage.ScreenDirection != ScreenDirection.HomeDown)
        {
            Height = 453;
            Width  = 662;
        }

        ToggleTopmost.IsChecked = this.GetUserConfig().WinMobileTopmostChecked;
        DataContext =  new WinMobileViewModel(elfImage);
        
        Binding nameBinding = null;
        if (!string.IsNullOrWhiteSpace(info.DevAlias))
        {
            nameBinding = new Binding {Path = new PropertyPath("ElfInfo.DevAlias")};
        }
        else if (!string.IsNullOrWhiteSpace(info.DevName))
        {
            nameBinding = new Binding {Path = new PropertyPath("ElfInfo.DevName")};
        }
        if (nameBinding != null)
        {
            SetBinding(TitleProperty, new MultiBinding
            {
                Bindings =
                {
                    new Binding {Path = new PropertyPath("ElfInfo.Group.Name")},
                    nameBinding, 
                    new Binding {Path = new PropertyPath("ElfInfo.Remark")},
                    new Binding {Path = new PropertyPath("ElfInfo.Coords")}
                },
                StringFormat    = "{0} {1} {2} {3}",
                FallbackValue   = info.DevName
            });
        }


        //订阅平台改变事件
        this.GetEvent<SoftTypeChangedEvent>().Subscribe(SubscribeSoftTypeChangedEvent, ThreadOption.UIThread);
        // Both subscriptions are removed in OnClosed. They deliver on the UI thread, so the
        // handlers can touch the window directly.
        this.GetEvent<WinMobileInputChangedEvent>().Subscribe(SubscribeWinMobileInputChangedEvent, ThreadOption.UIThread);
    }
    
    private void SubscribeSoftTypeChangedEvent(SoftType type)
    {
        //平台发生改变
        Close();
    }

    private void SubscribeWinMobileInputChangedEvent(bool changed)
    {
        ((WinMobileViewModel)DataContext).DisplayInput = changed;
    }

    /// <summary>
    /// The handler detaches itself after the first run, so the image is disposed only once even if
    /// Unloaded fires again.
    /// </summary>
    private void ElfMobile_Unloaded(object sender, RoutedEventArgs e)
    {
        elfImage.Dispose();
        Unloaded -= ElfMobile_Unloaded;
    }
    
    /// <summary>
    /// Only Minimized hides the image. Normal and Maximized both show it.
    /// </summary>
    protected override void OnStateChanged(EventArgs e)
    {
        base.OnStateChanged(e);
        switch (WindowState)
        {
            case WindowState.Normal:
                elfImage.WinVisible = true;
                break;
            case WindowState.Minimized:
                elfImage.WinVisible = false;
                break;
            case WindowState.Maximized:
                elfImage.WinVisible = true;
                break;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        this.GetEvent<SoftTypeChangedEvent>().Unsubscribe(SubscribeSoftTypeChangedEvent);
        this.GetEvent<WinMobileInputChangedEvent>().Unsubscribe(SubscribeWinMobileInputChangedEvent);
        
        base.OnClosed(e);
        GC.Collect();
    }
    
    /// <summary>
    /// The size follows the direction after rotating: HomeDown gets portrait 368x733, and every
    /// other direction gets landscape 662x453.
    /// </summary>
    private void GoRotate_OnClick(object sender, RoutedEventArgs e)
    {
        elfImage.Rotate();
        if (elfImage.ScreenDirection == ScreenDirection.HomeDown)
        {
            Height = 733;
            Width  = 368;
        }
        else
        {
            Height = 453;
            Width  = 662;
        }
    }

    
    /// <summary>
    /// Topmost follows the toggle through its binding; the click only saves the choice.
    /// </summary>
    private void ToggleTopmost_OnClick(object sender, RoutedEventArgs e)
    {
        this.GetUserConfig().WinMobileTopmostChecked = ToggleTopmost.IsChecked == true;
    }

    /// <summary>
    /// The clipboard text is sent from the CanExecute query itself. CanExecute is never set true,
    /// and blank text sends nothing.
    /// </summary>
    private void Ctrl_V_OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
        //ctrl v
        var text = Clipboard.GetText();
        if (!string.IsNullOrWhiteSpace(text))
        {
            elfImage.Input(text);
        }
    }
}
