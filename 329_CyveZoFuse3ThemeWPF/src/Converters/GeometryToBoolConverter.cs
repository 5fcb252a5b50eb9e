/*
 * Turns a Geometries value into true unless it equals Geometries.None; any other input, including
 * null, gives false, and ConvertBack returns its input unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Theme.WPF.Converters
{
    public class GeometryToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is Geometries geometry && geometry != Geometries.None;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value;
    }
}
