/*
 * Converts between the library's HorizontalAlignment enum and WPF's HorizontalAlignment in both
 * directions, matching members by name. Each direction parses the input's string form, so an enum
 * of either type, or a string holding a member name, converts. Stretch is the result whenever
 * parsing fails or the parsed value is not one of the four cases.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;
using BindableHorizontalAlignment = CyveZo.Fuse3.Bindable.Interfaces.HorizontalAlignment;
using WpfHorizontalAlignment = System.Windows.HorizontalAlignment;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(BindableHorizontalAlignment), typeof(WpfHorizontalAlignment))]
    public class HorizontalAlignmentValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stretch is the fallback, for example for null input or a string such as "Middle"
            // that names no member.
            WpfHorizontalAlignment target = WpfHorizontalAlignment.Stretch;
            if (Enum.TryParse(value?.ToString(), out BindableHorizontalAlignment source))
            {
                // Each of the four members maps to its namesake. A numeric string that parses to
                // an undefined value skips every case.
                switch (source)
                {
                    case BindableHorizontalAlignment.Left:
                        target = WpfHorizontalAlignment.Left;
                        break;
                    case BindableHorizontalAlignment.Center:
                        target = WpfHorizontalAlignment.Center;
                        break;
                    case BindableHorizontalAlignment.Right:
                        target = WpfHorizontalAlignment.Right;
                        break;
                    case BindableHorizontalAlignment.Stretch:
                        target = WpfHorizontalAlignment.Stretch;
                        break;
                }
            }
            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same Stretch fallback applies on the way back, so null or unparseable input from
            // the WPF side writes Stretch into the source.
            BindableHorizontalAlignment target = BindableHorizontalAlignment.Stretch;
            if (Enum.TryParse(value?.ToString(), out WpfHorizontalAlignment source))
            {
                switch (source)
                {
                    case WpfHorizontalAlignment.Left:
                        target = BindableHorizontalAlignment.Left;
                        break;
                    case WpfHorizontalAlignment.Center:
                        target = BindableHorizontalAlignment.Center;
                        break;
                    case WpfHorizontalAlignment.Right:
                        target = BindableHorizontalAlignment.Right;
                        break;
                    case WpfHorizontalAlignment.Stretch:
                        target = BindableHorizontalAlignment.Stretch;
                        break;
                }
            }
            return target;
        }
    }
}
