using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.TSG.ViewModels
{
    /// <summary>
    /// Converter class to convert doubles to rounded up integer values.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToIntegerConverter : IValueConverter
    {
        /// <summary>
        /// Method to convert double to rounded up integer values.
        /// </summary>
        /// <param name="value">value.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">parameters.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is not a boxed double, including when it is null.
            double dblValue = (double)value;
            // Math.Round rounds midpoints to even, so 0.5 gives "0" and 1.5 gives "2", despite the
            // summary's "rounded up".
            return ((int)Math.Round(dblValue, 0)).ToString();
        }

        /// <summary>
        /// Method to convert rounded up integer to double values.
        /// </summary>
        /// <param name="value">value.</param>
        /// <param name="targetType">target type.</param>
        /// <param name="parameter">parameters.</param>
        /// <param name="culture">culture info.</param>
        /// <returns>converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
