using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZdfFlatUI
{
    /// <summary>Flat button (WPF button look).</summary>
    public class FlatButton : Button
    {
    }

    /// <summary>Flat check box.</summary>
    public class FlatCheckBox : CheckBox
    {
    }

    /// <summary>Flat radio button (sic). Without a GroupName, buttons sharing a parent form a group.</summary>
    public class FlatRadionButton : RadioButton
    {
    }

    /// <summary>Flat toggle button (switch).</summary>
    public class FlatToggleButton : ToggleButton
    {
    }

    /// <summary>Combo box.</summary>
    public class ZComboBox : ComboBox
    {
    }

    /// <summary>Tab control.</summary>
    public class ZTabControl : TabControl
    {
    }

    /// <summary>Scroll viewer.</summary>
    public class ZScrollViewer : ScrollViewer
    {
    }

    /// <summary>
    /// Button showing a path icon. When <see cref="PathData"/> is set and the button has no other
    /// content, the icon (filled with the button's foreground) becomes the content.
    /// </summary>
    public class PathTextButton : Button
    {
        public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register(
            nameof(PathData), typeof(Geometry), typeof(PathTextButton), new PropertyMetadata(null, OnPathChanged));

        public static readonly DependencyProperty PathWidthProperty = DependencyProperty.Register(
            nameof(PathWidth), typeof(double), typeof(PathTextButton), new PropertyMetadata(16d));

        public static readonly DependencyProperty PathHeightProperty = DependencyProperty.Register(
            nameof(PathHeight), typeof(double), typeof(PathTextButton), new PropertyMetadata(16d));

        public Geometry PathData
        {
            get => (Geometry)GetValue(PathDataProperty);
            set => SetValue(PathDataProperty, value);
        }

        public double PathWidth
        {
            get => (double)GetValue(PathWidthProperty);
            set => SetValue(PathWidthProperty, value);
        }

        public double PathHeight
        {
            get => (double)GetValue(PathHeightProperty);
            set => SetValue(PathHeightProperty, value);
        }

        private Path _icon;

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PathTextButton)d;
            if (button.Content != null && !ReferenceEquals(button.Content, button._icon)) return;

            if (e.NewValue == null)
            {
                button.ClearValue(ContentProperty);
                button._icon = null;
                return;
            }

            if (button._icon == null)
            {
                button._icon = new Path { Stretch = Stretch.Uniform };
                button._icon.SetBinding(Shape.FillProperty, new Binding(nameof(Foreground)) { Source = button });
                button._icon.SetBinding(WidthProperty, new Binding(nameof(PathWidth)) { Source = button });
                button._icon.SetBinding(HeightProperty, new Binding(nameof(PathHeight)) { Source = button });
            }

            button._icon.Data = (Geometry)e.NewValue;
            button.Content = button._icon;
        }
    }
}
