/*
 * Multiplies a bound number by the parameter, divides by it going back, and uses scale 1 without a
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CyveZo.Talrelio.ValueConverters
{
    public class ScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both are parsed from their text with the invariant culture, so parameter "0.5" turns
            // 40 into 20, and ConvertBack turns 20 back into 40.
            double scale = parameter == null ? 1 : double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            return double.Parse(value.ToString(), CultureInfo.InvariantCulture) * scale;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double scale = parameter == null ? 1 : double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            return double.Parse(value.ToString(), CultureInfo.InvariantCulture) / scale;
        }
    }
}
