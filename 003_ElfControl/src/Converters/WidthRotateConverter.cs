/*
 * Mirrors the height converter with the bases swapped: when values[0] is 0 the base is 270, and
 * when it is unset or nonzero the base is 480. The base is scaled by a third, two thirds or not at
 * all for Smil, Middle and Big. For example, {5, Smil} gives 480 × 0.3333 ≈ 160.
 */
using ElfControl.Entitys;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElfControl.Converters
{
    public class WidthRotateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0) return 0;
            try
            {
                var viewSize = (ViewSize)values[1];
                if (values[0] == DependencyProperty.UnsetValue || (int)values[0] != 0)
                {
                    return GetValue(480, viewSize);
                }

                return GetValue(270, viewSize);
            }
            catch (Exception)
            {
                // A missing second value, a failed cast or an unknown ViewSize ends up here and
                // returns 480 × 0.3333 ≈ 160.
                return GetValue(480, ViewSize.Smil);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private double GetValue(double value, ViewSize viewSize)
        {
            switch (viewSize)
            {
                case ViewSize.Smil: return value * 0.3333;
                case ViewSize.Middle: return value * 0.6666;
                case ViewSize.Big: return value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
