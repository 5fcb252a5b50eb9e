/*
 * Turns true into Visibility.Collapsed and every other value, including false, null or a non-bool,
 * into Visible for WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.CurveAdjustmentControl
{
    class InvertBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility result = Visibility.Visible;
            if (value is bool && (bool)value == true)
            {
                result = Visibility.Collapsed;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack casts the value straight to bool and negates it, so it expects a bool.
            return !(bool)value;
        }
    }
}
