/*
 * Converts between the library's Orientation enum and WPF's Orientation by member name, in both
 * directions. Horizontal is the fallback for null, unparseable or unmatched input.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;
using BindableOrientation = CyveZo.Fuse3.Bindable.Interfaces.Orientation;
using WpfOrientation = System.Windows.Controls.Orientation;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(BindableOrientation), typeof(WpfOrientation))]
    public class OrientationValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Horizontal is returned unless the input's string form parses to Vertical. For
            // example, "Vertical" gives Vertical, while null or "Diagonal" gives Horizontal.
            WpfOrientation target = WpfOrientation.Horizontal;
            if (Enum.TryParse(value?.ToString(), out BindableOrientation source))
            {
                switch (source)
                {
                    case BindableOrientation.Horizontal:
                        target = WpfOrientation.Horizontal;
                        break;
                    case BindableOrientation.Vertical:
                        target = WpfOrientation.Vertical;
                        break;
                }
            }
            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BindableOrientation target = BindableOrientation.Horizontal;
            // Parsing the ToString text means the bindable enum value, the WPF enum value and a
            // plain string are all accepted here, since each prints its member name.
            if (Enum.TryParse(value?.ToString(), out WpfOrientation source))
            {
                switch (source)
                {
                    case WpfOrientation.Horizontal:
                        target = BindableOrientation.Horizontal;
                        break;
                    case WpfOrientation.Vertical:
                        target = BindableOrientation.Vertical;
                        break;
                }
            }
            return target;
        }
    }
}
