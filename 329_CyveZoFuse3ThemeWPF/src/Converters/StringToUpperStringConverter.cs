/*
 * Shows any bound value as upper-case text; null becomes an empty string, and ConvertBack returns
 * its input unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Theme.WPF.Converters
{
    public class StringToUpperStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            string valueStr = value.ToString();
            // Casing follows the culture handed in by the binding, not the thread's culture.
            return valueStr.ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
