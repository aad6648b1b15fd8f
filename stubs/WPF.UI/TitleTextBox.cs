// Stand-in for ZdfFlatUI's TitleTextBox (ZdfFlatUI is not served): a text box with a title.
using System.Windows;
using System.Windows.Controls;

namespace ZdfFlatUI
{
    /// <summary>Text box carrying a title; the title is not drawn (default text box look).</summary>
    public class TitleTextBox : TextBox
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(object), typeof(TitleTextBox), new PropertyMetadata(null));

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
