/*
 * Computes a height from two bound values, an int in values[0] and a ViewSize in values[1]. When
 * values[0] is 0 the base is 480; when it is unset or nonzero the base is 270. The base is then
 * scaled by a third, two thirds or not at all for Smil, Middle and Big. For example, {0, Middle}
 * gives 480 × 0.6666 ≈ 319.97.
 */
using ElfControl.Entitys;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElfControl.Converters
{
    public class HeightRotateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0) return 0;
            try
            {
                var viewSize = (ViewSize)values[1];
                if (values[0] == DependencyProperty.UnsetValue || (int)values[0] != 0)
                {
                    return GetValue(270, viewSize);
                }

                return GetValue(480, viewSize);
            }
            catch (Exception)
            {
                // A missing second value, a failed cast or an unknown ViewSize ends up here and
                // returns 270 × 0.3333 ≈ 90.
                return GetValue(270, ViewSize.Smil);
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
