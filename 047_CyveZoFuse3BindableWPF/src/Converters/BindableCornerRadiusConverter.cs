/*
 * Converts between the library's BindableCornerRadius and WPF's CornerRadius by copying the four
 * corner values by name. Input of any other type, including null, yields
 * DependencyProperty.UnsetValue, which the binding treats as having no value.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    public class BindableCornerRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BindableCornerRadius system)
            {
                // CornerRadius's constructor takes corners clockwise from top-left, so
                // bottom-right is passed before bottom-left.
                return new CornerRadius(system.TopLeft, system.TopRight, system.BottomRight, system.BottomLeft);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CornerRadius wpf)
            {
                return new BindableCornerRadius { TopLeft = wpf.TopLeft, TopRight = wpf.TopRight, BottomRight = wpf.BottomRight, BottomLeft = wpf.BottomLeft};
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
