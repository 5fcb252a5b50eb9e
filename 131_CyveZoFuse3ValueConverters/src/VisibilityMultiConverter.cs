/*
 * Combines the bound boolean values into a Visibility: AND by default, OR when the parameter reads
 * "||"; true gives Visible, false Collapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.ValueConverters
{
    public class VisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isOr = parameter != null && parameter.ToString().Equals("||", StringComparison.Ordinal);
            // Values that are not bool are skipped, so with none left AND yields Visible and OR
            // yields Collapsed; {true, false} gives Collapsed under AND, Visible under OR.
            var visible = values.OfType<bool>()
                .Aggregate(isOr ? false : true, (current, value) => isOr ? current | value : current & value);
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
