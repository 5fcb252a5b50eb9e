/*
 * Maps the library's Stretch enum to WPF's media Stretch and back for data binding. Each direction
 * stringifies the incoming value, parses it as the source enum, and switches on the parsed member
 * to choose the target member with the same name. None is the fallback in both directions, used
 * for null, unparsable text and parsed values outside the four named cases, so the binding always
 * gets a concrete Stretch value.
 */
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// StretchValueConverter class converts values between:
    /// <see cref="Interfaces.Stretch"/> and <see cref="System.Windows.Media.Stretch"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.Stretch), typeof(System.Windows.Media.Stretch))]
    public class StretchValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With a null value, ToString yields null, TryParse fails, and this None is returned
            // unchanged.
            System.Windows.Media.Stretch result = System.Windows.Media.Stretch.None;

            if (Enum.TryParse(value?.ToString(), out Interfaces.Stretch convertValue))
            {
                switch (convertValue)
                {
                    case Interfaces.Stretch.Uniform:
                        result = System.Windows.Media.Stretch.Uniform;
                        break;
                    case Interfaces.Stretch.Fill:
                        result = System.Windows.Media.Stretch.Fill;
                        break;
                    case Interfaces.Stretch.UniformToFill:
                        result = System.Windows.Media.Stretch.UniformToFill;
                        break;
                    case Interfaces.Stretch.None:
                        result = System.Windows.Media.Stretch.None;
                        break;
                    // Reached when numeric text such as "42" parses to an unnamed member; it maps
                    // to None rather than throwing.
                    default:
                        result = System.Windows.Media.Stretch.None;
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Interfaces.Stretch result = Interfaces.Stretch.None;

            // A boxed WPF Stretch and its name string both parse here; text like "Uniform" becomes
            // the library's Uniform through the switch below.
            if (Enum.TryParse(value?.ToString(), out System.Windows.Media.Stretch convertValue))
            {
                switch (convertValue)
                {
                    case System.Windows.Media.Stretch.Uniform:
                        result = Interfaces.Stretch.Uniform;
                        break;
                    case System.Windows.Media.Stretch.Fill:
                        result = Interfaces.Stretch.Fill;
                        break;
                    case System.Windows.Media.Stretch.UniformToFill:
                        result = Interfaces.Stretch.UniformToFill;
                        break;
                    case System.Windows.Media.Stretch.None:
                        result = Interfaces.Stretch.None;
                        break;
                    default:
                        result = Interfaces.Stretch.None;
                        break;
                }
            }

            return result;
        }
    }
}
