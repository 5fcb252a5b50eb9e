/*
 * Converts between a non-null DateTime and a nullable one, with the binding parameter as the date
 * that stands for "no value". Convert turns any value on the parameter's calendar day into null,
 * and ConvertBack turns null back into the parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Simple converter to go from a null value in databinding to some default date time (normally the start datetime of the year grid so it works with it)
    /// </summary>
    public class NullableDateToDefaultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both converters throw ArgumentException when the parameter is not a DateTime.
            // Convert also throws on a null value, because null is not a DateTime.
            if (!(parameter is DateTime))
                throw new ArgumentException("NullableDateToDefaultConverter Parameter is not of correct type", "parameter");

            if (!(value is DateTime))
                throw new ArgumentException("NullableDateToDefaultConverter Value is not of correct type", "value");

            DateTime defaultDate = (DateTime)parameter;
            DateTime currentValue = (DateTime)value;
            // Only the date parts are compared, so a value at 14:30 on the parameter's day still
            // becomes null.
            if (currentValue.Date == defaultDate.Date)
                return (DateTime?)null;
            else
                return (DateTime?)currentValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is DateTime))
                throw new ArgumentException("NullableDateToDefaultConverter Parameter is not of correct type", "parameter");

            // A boxed DateTime? is a plain DateTime or null, so this accepts both.
            if (!(value is DateTime?) && value != null)
                throw new ArgumentException("NullableDateToDefaultConverter Value is not of correct type", "value");

            DateTime defaultDate = (DateTime)parameter;
            DateTime? currentValue = (DateTime?)value;
            if (currentValue.HasValue)
                return currentValue.Value;
            else
                return defaultDate;
        }
    }
}
