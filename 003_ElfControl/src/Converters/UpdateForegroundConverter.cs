/*
 * Turns a bool into a foreground brush, red for true and black for false. A null value throws when
 * it is unboxed.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ElfControl.Converters;
public class UpdateForegroundConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if ((bool)value)
        {
            return Brushes.Red;
        }
        else
        {
            return Brushes.Black;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
