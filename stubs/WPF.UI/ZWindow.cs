// Stand-in for ZdfFlatUI's ZWindow (ZdfFlatUI is not served): a window with switchable caption buttons.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ZdfFlatUI
{
    /// <summary>
    /// Window whose minimize and maximize caption buttons can be switched off.
    /// </summary>
    public class ZWindow : Window
    {
        public static readonly DependencyProperty MaximizeBoxProperty = DependencyProperty.Register(
            nameof(MaximizeBox), typeof(bool), typeof(ZWindow), new PropertyMetadata(true, OnBoxChanged));

        public static readonly DependencyProperty MinimizeBoxProperty = DependencyProperty.Register(
            nameof(MinimizeBox), typeof(bool), typeof(ZWindow), new PropertyMetadata(true, OnBoxChanged));

        /// <summary>Whether the maximize caption button is enabled.</summary>
        public bool MaximizeBox
        {
            get => (bool)GetValue(MaximizeBoxProperty);
            set => SetValue(MaximizeBoxProperty, value);
        }

        /// <summary>Whether the minimize caption button is enabled.</summary>
        public bool MinimizeBox
        {
            get => (bool)GetValue(MinimizeBoxProperty);
            set => SetValue(MinimizeBoxProperty, value);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            ApplyBoxes();
        }

        private static void OnBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZWindow)d).ApplyBoxes();
        }

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void ApplyBoxes()
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;

            var style = GetWindowLong(handle, GWL_STYLE);
            style = MaximizeBox ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX;
            style = MinimizeBox ? style | WS_MINIMIZEBOX : style & ~WS_MINIMIZEBOX;
            SetWindowLong(handle, GWL_STYLE, style);
        }
    }
}
