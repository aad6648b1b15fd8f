using System;
using System.Globalization;
using System.Windows.Data;

namespace GalvaTro.Wpf.Util.Converters
{
    /// <summary>
    /// Binds radio buttons to one value of T: IsChecked is true when the bound value equals the
    /// ConverterParameter (a T or its name/number as text); checking a button writes the
    /// parameter back, unchecking writes nothing.
    /// </summary>
    public class RadioCheckedConvert<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T current && TryParse(parameter, out var target) && Equals(current, target);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked && TryParse(parameter, out var target) ? target : Binding.DoNothing;
        }

        private static bool TryParse(object parameter, out T result)
        {
            result = default(T);
            if (parameter is T t)
            {
                result = t;
                return true;
            }
            if (parameter == null) return false;
            try
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                result = (T)(type.IsEnum ? Enum.Parse(type, parameter.ToString(), true) : System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture));
                return true;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
