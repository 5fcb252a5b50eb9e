/*
 * Maps a boolean to Visibility inversely for WPF bindings: true gives Collapsed, while false, a
 * nullable without value, or any non-bool input gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.Pediatrics
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = false;

            if (value is bool)
            {
                result = (bool) value;
            }
            else if (value is bool?)
            {
                bool? q = (bool?) value;
                result = q.HasValue ? q.Value : false;
            }

            return result ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion returns true for Collapsed or Hidden, and false for Visible or any
            // non-Visibility value.
            return (value is Visibility) && (Visibility) value != Visibility.Visible;
        }
    }
}
