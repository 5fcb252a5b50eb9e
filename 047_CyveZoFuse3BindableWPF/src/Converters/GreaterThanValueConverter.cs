/*
 * Returns true when the bound number is greater than the ConverterParameter.
 */
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(double), typeof(bool))]
    public class GreaterThanValueConverter : IValueConverter
    {
        /// <summary>
        /// Both values parse with the current culture. If either parse fails the result is false,
        /// and a NaN value gives true. For example, 5 with "3" gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !double.TryParse(value?.ToString(), out double actual) || !double.TryParse(parameter?.ToString(), out double target) ? false : double.IsNaN(actual) || actual > target;

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
