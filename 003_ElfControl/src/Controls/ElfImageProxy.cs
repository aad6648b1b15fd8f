/*
 * Hosts a device mirror: the first non-null ElfInfo assigned makes ElfImageProvider supply the
 * matching ElfImage, which is switched to View mode and shown as Content. After that, the proxy's
 * IsVisible is passed to the image's WinVisible, so the mirror renders again whenever the proxy is
 * shown.
 */
using GalvaTro.Wpf.Util.Extensions;
using ElfControl.Entitys;
using ElfControl.Entitys.Events;
using ElfControl.Providers;
using System.Windows;
using System.Windows.Controls;

namespace ElfControl.Controls
{
    public class ElfImageProxy : UserControl
    {
        public static readonly DependencyProperty ElfInfoProperty = DependencyProperty.Register(
            nameof(ElfInfo), typeof(ElfInfo), typeof(ElfImageProxy), new PropertyMetadata((s, e) =>
            {
                if (e.IsInDesignMode()) return;

                if (e.NewValue == null)
                {
                    return;
                }

                // Content is built only for the first non-null assignment. Replacing ElfInfo later
                // keeps the image already shown.
                if (e.OldValue != null)
                {
                    return;
                }

                var elfInfo = (ElfInfo)e.NewValue;
                if (s is ElfImageProxy proxy)
                {
                    var image = ElfImageProvider.GetElfImage(elfInfo);
                    // The mode is set before the image enters the tree, so its Loaded handler sees
                    // View and renders once instead of starting the Control loop.
                    image.Arg.Mode = ImageMode.View;
                    proxy.Content = image;
                }
            }));

        public ElfInfo ElfInfo
        {
            get => (ElfInfo)this.GetValue(ElfInfoProperty);
            set => this.SetValue(ElfInfoProperty, value);
        }

        public ElfImageProxy()
        {
            IsVisibleChanged += ElfImageProxy_IsVisibleChanged;
        }

        private void ElfImageProxy_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Content is ElfImage img)
            {
                // Becoming visible triggers an immediate View-mode render through the WinVisible
                // setter.
                img.WinVisible = IsVisible;
            }
        }
    }
}
