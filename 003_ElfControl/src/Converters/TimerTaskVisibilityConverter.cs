/*
 * Shows an element only when the int value matches the parameter, which is one integer or a
 * '|'-separated list. For example, "1|3" gives Visible for 1 or 3 and Collapsed for 2.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElfControl.Converters;

public class TimerTaskVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter must be a non-null string of integers, because int.Parse throws on
        // anything else. It is parsed again on every conversion.
        var par = (string)parameter;
        if (par.Contains("|"))
        {
            var ns = par.Split('|');
            foreach (var n in ns)
            {
                if ((int)value==int.Parse(n))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }
        return (int)value == int.Parse(par) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
