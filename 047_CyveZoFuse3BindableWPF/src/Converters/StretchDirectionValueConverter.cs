/*
 * Maps the library's StretchDirection enum to WPF's StretchDirection and back for data binding.
 * Each method turns the incoming value into text, parses that text as the source enum, and
 * switches on the parsed member to pick the matching target member. Both directions fall back to
 * Both when parsing fails or when a parsed value matches no named case, so a binding always
 * receives a real StretchDirection from this converter and never null or Binding.DoNothing.
 */
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// StretchDirectionValueConverter class converts values between:
    /// <see cref="Interfaces.StretchDirection"/> and <see cref="System.Windows.Controls.StretchDirection"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.StretchDirection), typeof(System.Windows.Controls.StretchDirection))]
    public class StretchDirectionValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at Both covers null or unparsable input, because the switch is then
            // skipped: a null value gives a null string, and TryParse returns false.
            System.Windows.Controls.StretchDirection result = System.Windows.Controls.StretchDirection.Both;

            if (Enum.TryParse(value?.ToString(), out Interfaces.StretchDirection convertValue))
            {
                switch (convertValue)
                {
                    case Interfaces.StretchDirection.DownOnly:
                        result = System.Windows.Controls.StretchDirection.DownOnly;
                        break;
                    case Interfaces.StretchDirection.UpOnly:
                        result = System.Windows.Controls.StretchDirection.UpOnly;
                        break;
                    case Interfaces.StretchDirection.Both:
                        result = System.Windows.Controls.StretchDirection.Both;
                        break;
                    // Enum.TryParse also accepts numeric text, so a string such as "9" can parse
                    // to an unnamed value and land here.
                    default:
                        result = System.Windows.Controls.StretchDirection.Both;
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Interfaces.StretchDirection result = Interfaces.StretchDirection.Both;

            // Parsing the ToString text accepts either a boxed WPF enum or its name as a string;
            // the parse is case-sensitive, so "uponly" fails and the result stays Both.
            if (Enum.TryParse(value?.ToString(), out System.Windows.Controls.StretchDirection convertValue))
            {
                switch (convertValue)
                {
                    case System.Windows.Controls.StretchDirection.DownOnly:
                        result = Interfaces.StretchDirection.DownOnly;
                        break;
                    case System.Windows.Controls.StretchDirection.UpOnly:
                        result = Interfaces.StretchDirection.UpOnly;
                        break;
                    case System.Windows.Controls.StretchDirection.Both:
                        result = Interfaces.StretchDirection.Both;
                        break;
                    default:
                        result = Interfaces.StretchDirection.Both;
                        break;
                }
            }

            return result;
        }
    }
}
