/*
 * Converts between the library's MediaState enum and WPF's MediaState by member name, covering
 * Manual, Play, Close, Pause and Stop. Both directions parse the input's string form, so either
 * enum type, or a string holding a member name, converts. Anything that fails to parse or matches
 * no case becomes Manual.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using BindableMediaState = CyveZo.Fuse3.Bindable.Interfaces.MediaState;
using WpfMediaState = System.Windows.Controls.MediaState;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(BindableMediaState), typeof(WpfMediaState))]
    public class MediaStateValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Manual is the fallback, for example for null input, an empty string or a name the
            // bindable enum lacks.
            WpfMediaState target = WpfMediaState.Manual;
            if (Enum.TryParse(value?.ToString(), out BindableMediaState source))
            {
                // Only names defined in both enums are mapped. A numeric string that parses to an
                // undefined value keeps Manual.
                switch (source)
                {
                    case BindableMediaState.Manual:
                        target = WpfMediaState.Manual;
                        break;
                    case BindableMediaState.Play:
                        target = WpfMediaState.Play;
                        break;
                    case BindableMediaState.Close:
                        target = WpfMediaState.Close;
                        break;
                    case BindableMediaState.Pause:
                        target = WpfMediaState.Pause;
                        break;
                    case BindableMediaState.Stop:
                        target = WpfMediaState.Stop;
                        break;
                }
            }
            return target;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse direction keeps the same Manual fallback, so null or unparseable input
            // from the WPF side writes Manual into the source.
            BindableMediaState target = BindableMediaState.Manual;
            if (Enum.TryParse(value?.ToString(), out WpfMediaState source))
            {
                switch (source)
                {
                    case WpfMediaState.Manual:
                        target = BindableMediaState.Manual;
                        break;
                    case WpfMediaState.Play:
                        target = BindableMediaState.Play;
                        break;
                    case WpfMediaState.Close:
                        target = BindableMediaState.Close;
                        break;
                    case WpfMediaState.Pause:
                        target = BindableMediaState.Pause;
                        break;
                    case WpfMediaState.Stop:
                        target = BindableMediaState.Stop;
                        break;
                }
            }
            return target;
        }
    }
}
