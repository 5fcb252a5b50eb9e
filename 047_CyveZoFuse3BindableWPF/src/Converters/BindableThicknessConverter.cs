/*
 * Converts between BindableThickness and WPF's Thickness by copying Left, Top, Right and Bottom.
 * Null or any other input type returns DependencyProperty.UnsetValue, so the binding uses its
 * fallback.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    public class BindableThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is BindableThickness system)
            {
                // Thickness's four-argument constructor is ordered left, top, right, bottom, which
                // matches the copy in ConvertBack.
                return new Thickness(system.Left, system.Top, system.Right, system.Bottom);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness wpf)
            {
                return new BindableThickness { Left = wpf.Left, Top = wpf.Top, Right = wpf.Right, Bottom = wpf.Bottom };
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
