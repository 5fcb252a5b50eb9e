/*
 * Maps this library's AutoToolTipPlacement enum to WPF's AutoToolTipPlacement and back for XAML
 * bindings. Both directions go through the value's string form, so any input whose ToString text
 * names a member of the other enum converts. Anything else falls back to the zero default, which
 * is None on the WPF side.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using BindableAutoToolTipPlacement = CyveZo.Fuse3.Bindable.Interfaces.AutoToolTipPlacement;
using WpfAutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(BindableAutoToolTipPlacement), typeof(WpfAutoToolTipPlacement))]
    public class AutoToolTipPlacementValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts at the WPF default, None. It is returned unchanged when parsing fails (null,
            // an empty string or an unknown name) or when the parsed value matches no case, such
            // as a numeric string like "7" that parses to an undefined value.
            WpfAutoToolTipPlacement target = default;
            if (Enum.TryParse(value?.ToString(), out BindableAutoToolTipPlacement source))
            {
                switch (source)
                {
                    case BindableAutoToolTipPlacement.None:
                        target = WpfAutoToolTipPlacement.None;
                        break;
                    case BindableAutoToolTipPlacement.TopLeft:
                        target = WpfAutoToolTipPlacement.TopLeft;
                        break;
                    case BindableAutoToolTipPlacement.BottomRight:
                        target = WpfAutoToolTipPlacement.BottomRight;
                        break;
                }
            }
            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Mirrors Convert: null or unmatched input gives the bindable enum's zero value.
            BindableAutoToolTipPlacement target = default;
            if (Enum.TryParse(value?.ToString(), out WpfAutoToolTipPlacement source))
            {
                switch (source)
                {
                    case WpfAutoToolTipPlacement.None:
                        target = BindableAutoToolTipPlacement.None;
                        break;
                    case WpfAutoToolTipPlacement.TopLeft:
                        target = BindableAutoToolTipPlacement.TopLeft;
                        break;
                    case WpfAutoToolTipPlacement.BottomRight:
                        target = BindableAutoToolTipPlacement.BottomRight;
                        break;
                }
            }
            return target;
        }
    }
}
