/*
 * Turns a width into a rectangle at the origin that is 99% as wide and 15 high. For example, 200
 * gives Rect(0, 0, 198, 15). The value must be a boxed double, or the cast throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElfControl.Converters
{
    class Width2RectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Rect(0,0,(double)value*0.99,15);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
