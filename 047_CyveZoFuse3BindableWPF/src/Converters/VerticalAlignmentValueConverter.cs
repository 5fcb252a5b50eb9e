/*
 * Maps the library's VerticalAlignment enum to WPF's VerticalAlignment and back for data binding.
 * Each method stringifies the incoming value, parses it as the source enum, and switches over Top,
 * Center, Bottom and Stretch to choose the matching member. Stretch is the fallback in both
 * directions for null, unparsable or unnamed values, so the binding always receives a concrete
 * alignment and never Binding.DoNothing.
 */
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(Interfaces.VerticalAlignment), typeof(System.Windows.VerticalAlignment))]
    public class VerticalAlignmentValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at Stretch means null input, whose text is null and so fails TryParse,
            // returns Stretch.
            System.Windows.VerticalAlignment result = System.Windows.VerticalAlignment.Stretch;

            if (Enum.TryParse(value?.ToString(), out Interfaces.VerticalAlignment convertValue))
            {
                switch (convertValue)
                {
                    case Interfaces.VerticalAlignment.Top:
                        result = System.Windows.VerticalAlignment.Top;
                        break;
                    case Interfaces.VerticalAlignment.Center:
                        result = System.Windows.VerticalAlignment.Center;
                        break;
                    case Interfaces.VerticalAlignment.Bottom:
                        result = System.Windows.VerticalAlignment.Bottom;
                        break;
                    case Interfaces.VerticalAlignment.Stretch:
                        result = System.Windows.VerticalAlignment.Stretch;
                        break;
                    // Numeric text such as "11" can parse to an unnamed member; it is mapped to
                    // Stretch here.
                    default:
                        result = System.Windows.VerticalAlignment.Stretch;
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse direction uses the same Stretch default, so unparsable WPF input never
            // leaves the source without a value.
            Interfaces.VerticalAlignment result = Interfaces.VerticalAlignment.Stretch;

            if (Enum.TryParse(value?.ToString(), out System.Windows.VerticalAlignment convertValue))
            {
                switch (convertValue)
                {
                    case System.Windows.VerticalAlignment.Top:
                        result = Interfaces.VerticalAlignment.Top;
                        break;
                    case System.Windows.VerticalAlignment.Center:
                        result = Interfaces.VerticalAlignment.Center;
                        break;
                    case System.Windows.VerticalAlignment.Bottom:
                        result = Interfaces.VerticalAlignment.Bottom;
                        break;
                    case System.Windows.VerticalAlignment.Stretch:
                        result = Interfaces.VerticalAlignment.Stretch;
                        break;
                    // An unnamed parsed WPF value also becomes Stretch.
                    default:
                        result = Interfaces.VerticalAlignment.Stretch;
                        break;
                }
            }
            return result;
        }
    }
}
