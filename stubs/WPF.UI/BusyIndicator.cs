// Stand-in for ZdfFlatUI's BusyIndicator (ZdfFlatUI is not served): an overlay with a progress bar.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZdfFlatUI
{
    /// <summary>
    /// Shows its content and, while <see cref="IsBusy"/> is true, a translucent overlay on top of it
    /// with a progress bar and <see cref="Text"/> (and <see cref="BusyContent"/>, if any). The bar
    /// runs indeterminate unless <see cref="IsProgress"/> is set, when it shows
    /// <see cref="Value"/> between <see cref="Minimum"/> and <see cref="Maximum"/>.
    /// With no content it is just the overlay (place it last in a Grid).
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(BusyIndicator), new PropertyMetadata("加载中..."));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata(null));

        public static readonly DependencyProperty IsProgressProperty = DependencyProperty.Register(
            nameof(IsProgress), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(BusyIndicator), new PropertyMetadata(0d));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(BusyIndicator), new PropertyMetadata(100d));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(BusyIndicator), new PropertyMetadata(0d));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }

        public bool IsProgress
        {
            get => (bool)GetValue(IsProgressProperty);
            set => SetValue(IsProgressProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static readonly ControlTemplate BusyTemplate = CreateTemplate();

        public BusyIndicator()
        {
            Template = BusyTemplate;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }

        private static Binding FromParent(string path, IValueConverter converter = null)
            => new Binding(path) { RelativeSource = RelativeSource.TemplatedParent, Converter = converter };

        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Grid));

            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetBinding(ContentPresenter.ContentProperty, FromParent(nameof(Content)));
            presenter.SetBinding(ContentPresenter.ContentTemplateProperty, FromParent(nameof(ContentTemplate)));
            presenter.SetBinding(FrameworkElement.HorizontalAlignmentProperty, FromParent(nameof(HorizontalContentAlignment)));
            presenter.SetBinding(FrameworkElement.VerticalAlignmentProperty, FromParent(nameof(VerticalContentAlignment)));
            root.AppendChild(presenter);

            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF)));
            overlay.SetBinding(UIElement.VisibilityProperty, FromParent(nameof(IsBusy), new BooleanToVisibilityConverter()));
            root.AppendChild(overlay);

            var card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BackgroundProperty, Brushes.White);
            card.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            card.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            card.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            card.SetValue(Border.PaddingProperty, new Thickness(16, 12, 16, 12));
            card.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            card.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            overlay.AppendChild(card);

            var stack = new FrameworkElementFactory(typeof(StackPanel));
            card.AppendChild(stack);

            var bar = new FrameworkElementFactory(typeof(ProgressBar));
            bar.SetValue(FrameworkElement.WidthProperty, 200d);
            bar.SetValue(FrameworkElement.HeightProperty, 6d);
            bar.SetBinding(ProgressBar.IsIndeterminateProperty, FromParent(nameof(IsProgress), new InverseBoolConverter()));
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.MinimumProperty, FromParent(nameof(Minimum)));
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.MaximumProperty, FromParent(nameof(Maximum)));
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, FromParent(nameof(Value)));
            stack.AppendChild(bar);

            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 8, 0, 0));
            text.SetValue(FrameworkElement.MaxWidthProperty, 400d);
            text.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            text.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            text.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
            text.SetBinding(TextBlock.TextProperty, FromParent(nameof(Text)));
            stack.AppendChild(text);

            var busyContent = new FrameworkElementFactory(typeof(ContentPresenter));
            busyContent.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busyContent.SetBinding(ContentPresenter.ContentProperty, FromParent(nameof(BusyContent)));
            stack.AppendChild(busyContent);

            var template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root };
            template.Seal();
            return template;
        }

        private sealed class InverseBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => !(value is bool b && b);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => !(value is bool b && b);
        }
    }
}
