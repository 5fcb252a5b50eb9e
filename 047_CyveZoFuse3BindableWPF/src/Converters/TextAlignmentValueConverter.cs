/*
 * Translates between the library's TextAlignment enum and WPF's TextAlignment for bindings. Each
 * direction stringifies the incoming value, parses it as the source enum, and maps the four named
 * alignments one to one through a switch. Input that fails to parse returns Binding.DoNothing
 * instead of a default, so the binding leaves its target or source as it was.
 */
using Interfaces = CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// TextAlignmentValueConverter class converts values between:
    /// <see cref="Interfaces.TextAlignment"/> and <see cref="System.Windows.TextAlignment"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.TextAlignment), typeof(Interfaces.TextAlignment))]
    public class TextAlignmentValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Enum.TryParse(value?.ToString(), out Interfaces.TextAlignment convertValue))
            {
                // Left is kept for a value that parses but matches none of the four cases, such as
                // numeric text like "12".
                System.Windows.TextAlignment result = System.Windows.TextAlignment.Left;

                switch (convertValue)
                {
                    case Interfaces.TextAlignment.Left:
                        result = System.Windows.TextAlignment.Left;
                        break;
                    case Interfaces.TextAlignment.Right:
                        result = System.Windows.TextAlignment.Right;
                        break;
                    case Interfaces.TextAlignment.Center:
                        result = System.Windows.TextAlignment.Center;
                        break;
                    case Interfaces.TextAlignment.Justify:
                        result = System.Windows.TextAlignment.Justify;
                        break;
                }
                return result;
            }

            // Reached for null or unparsable input; the binding engine then skips this update.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Enum.TryParse(value?.ToString(), out System.Windows.TextAlignment convertValue))
            {
                // Nullable, so a parsed value outside the four cases is returned as null rather
                // than as a chosen alignment.
                Interfaces.TextAlignment? result = null;

                switch (convertValue)
                {
                    case System.Windows.TextAlignment.Left:
                        result = Interfaces.TextAlignment.Left;
                        break;
                    case System.Windows.TextAlignment.Right:
                        result = Interfaces.TextAlignment.Right;
                        break;
                    case System.Windows.TextAlignment.Center:
                        result = Interfaces.TextAlignment.Center;
                        break;
                    case System.Windows.TextAlignment.Justify:
                        result = Interfaces.TextAlignment.Justify;
                        break;
                }

                return result;
            }

            // The same skip-update result as in Convert when the text does not parse as the WPF
            // enum.
            return Binding.DoNothing;
        }
    }
}
