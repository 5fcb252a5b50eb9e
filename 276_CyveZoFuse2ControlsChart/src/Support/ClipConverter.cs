/*
 * Turns a bound width, height and corner radius into a frozen rounded-rectangle geometry inset
 * half a unit on each side.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public class ClipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other input yields UnsetValue, which makes the binding use its fallback or
            // default value.
            if (values.Length == 3 && values[0] is double && values[1] is double && values[2] is double)
            {
                var width = (double)values[0];
                var height = (double)values[1];
                if (width < double.Epsilon || height < double.Epsilon)
                {
                    return Geometry.Empty;
                }

                var radius = (double)values[2];
                // For 100 by 40 the rectangle spans 0.5 to 99.5 across and 0.5 to 39.5 down;
                // Math.Max keeps sizes under 1 from going negative.
                var geometry = new RectangleGeometry(
                    new Rect(0.5, 0.5, Math.Max(0, width - 1), Math.Max(0, height - 1)),
                    radius,
                    radius);
                // Freezing makes the geometry read-only, so WPF can share it across threads
                // without tracking changes.
                geometry.Freeze();
                return geometry;
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
