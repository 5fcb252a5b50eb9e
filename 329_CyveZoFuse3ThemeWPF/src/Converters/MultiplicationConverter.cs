/*
 * Multiplies a bound number by a factor given as the converter parameter, and divides by that
 * factor in ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Theme.WPF.Converters
{
    public class MultiplicationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is parsed with the current culture and the parameter with the invariant
            // culture, so a XAML factor such as "0.5" reads the same in every locale. If either is
            // null or unparsable, the value passes through. For example, 12 with "0.5" gives 6.0.
            if (value == null || parameter == null ||
                !double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out double valueDouble) ||
                !double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double parameterDouble))
            {
                return value;
            }

            return valueDouble * parameterDouble;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A zero factor also returns the value as is, so no division by zero happens; 6.0 with
            // "0.5" gives back 12.0.
            if (value == null || parameter == null ||
                !double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out double valueDouble) ||
                !double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double parameterDouble) || parameterDouble == 0)
            {
                return value;
            }

            return valueDouble / parameterDouble;
        }
    }
}
