// Stand-in for ZdfFlatUI's ZTextBox and IconTextBox (ZdfFlatUI is not served): text boxes.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZdfFlatUI
{
    /// <summary>Text box (default text box look).</summary>
    public class ZTextBox : TextBox
    {
    }

    /// <summary>
    /// Text box with an optional icon and a watermark. The icon is not drawn (default text box
    /// look); <see cref="IsShowIcon"/> is kept for callers that switch it.
    /// </summary>
    public class IconTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            nameof(Watermark), typeof(string), typeof(IconTextBox), new PropertyMetadata(string.Empty, OnWatermarkChanged));

        public static readonly DependencyProperty IsShowIconProperty = DependencyProperty.Register(
            nameof(IsShowIcon), typeof(bool), typeof(IconTextBox), new PropertyMetadata(true));

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public bool IsShowIcon
        {
            get => (bool)GetValue(IsShowIconProperty);
            set => SetValue(IsShowIconProperty, value);
        }

        public IconTextBox()
        {
            WatermarkAdorner.Attach(this, () => Watermark);
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => WatermarkAdorner.Refresh((TextBox)d);
    }

    /// <summary>Draws the watermark text over an empty text box.</summary>
    internal sealed class WatermarkAdorner : Adorner
    {
        private readonly TextBox _box;
        private readonly System.Func<string> _text;

        private WatermarkAdorner(TextBox box, System.Func<string> text) : base(box)
        {
            _box = box;
            _text = text;
            IsHitTestVisible = false;
        }

        public static void Attach(TextBox box, System.Func<string> text)
        {
            box.Loaded += (s, e) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(box);
                if (layer == null) return;
                var existing = layer.GetAdorners(box);
                if (existing != null)
                    foreach (var a in existing)
                        if (a is WatermarkAdorner) return;
                layer.Add(new WatermarkAdorner(box, text));
            };
            box.TextChanged += (s, e) => Refresh(box);
            box.IsVisibleChanged += (s, e) => Refresh(box);
        }

        public static void Refresh(TextBox box)
        {
            var layer = AdornerLayer.GetAdornerLayer(box);
            var adorners = layer?.GetAdorners(box);
            if (adorners == null) return;
            foreach (var a in adorners)
                if (a is WatermarkAdorner) a.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var text = _text();
            if (string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(_box.Text) || !_box.IsVisible) return;

            var typeface = new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch);
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, _box.FlowDirection, typeface,
                _box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                MaxTextWidth = System.Math.Max(1, _box.ActualWidth - _box.Padding.Left - _box.Padding.Right
                                                  - _box.BorderThickness.Left - _box.BorderThickness.Right - 4),
                MaxLineCount = _box.AcceptsReturn ? int.MaxValue : 1,
                Trimming = TextTrimming.CharacterEllipsis
            };

            var left = _box.BorderThickness.Left + _box.Padding.Left + 2;
            double top;
            if (_box.VerticalContentAlignment == VerticalAlignment.Center)
                top = (_box.ActualHeight - formatted.Height) / 2;
            else if (_box.VerticalContentAlignment == VerticalAlignment.Bottom)
                top = _box.ActualHeight - _box.BorderThickness.Bottom - _box.Padding.Bottom - formatted.Height;
            else
                top = _box.BorderThickness.Top + _box.Padding.Top;

            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, _box.ActualWidth, _box.ActualHeight)));
            drawingContext.DrawText(formatted, new Point(left, top));
            drawingContext.Pop();
        }
    }
}
