/*
 * Maps the library's TextTrimming enum to WPF's TextTrimming and back for bindings. Each method
 * stringifies the incoming value, parses it as the source enum, and switches over the three named
 * trimming modes to pick the matching member. Failed parses, including null input, return
 * Binding.DoNothing, so the binding keeps its current value instead of writing a fallback.
 */
using Interfaces = CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// TextTrimmingValueConverter class converts values between:
    /// <see cref="Interfaces.TextTrimming"/> and <see cref="System.Windows.TextTrimming"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.TextTrimming), typeof(System.Windows.TextTrimming))]
    public class TextTrimmingValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Enum.TryParse(value?.ToString(), out Interfaces.TextTrimming convertValue))
            {
                // None is kept when the value parses to something outside the three cases, for
                // example numeric text like "7".
                System.Windows.TextTrimming result = System.Windows.TextTrimming.None;

                switch (convertValue)
                {
                    case Interfaces.TextTrimming.None:
                        result = System.Windows.TextTrimming.None;
                        break;
                    case Interfaces.TextTrimming.WordEllipsis:
                        result = System.Windows.TextTrimming.WordEllipsis;
                        break;
                    case Interfaces.TextTrimming.CharacterEllipsis:
                        result = System.Windows.TextTrimming.CharacterEllipsis;
                        break;
                }

                return result;
            }

            // Null or unparsable input lands here, and the binding engine skips the update.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Enum.TryParse(value?.ToString(), out System.Windows.TextTrimming convertValue))
            {
                // Nullable, so a parsed WPF value with no matching case comes back as null rather
                // than as None.
                Interfaces.TextTrimming? result = null;

                switch (convertValue)
                {
                    case System.Windows.TextTrimming.None:
                        result = Interfaces.TextTrimming.None;
                        break;
                    case System.Windows.TextTrimming.WordEllipsis:
                        result = Interfaces.TextTrimming.WordEllipsis;
                        break;
                    case System.Windows.TextTrimming.CharacterEllipsis:
                        result = Interfaces.TextTrimming.CharacterEllipsis;
                        break;
                }

                return result;
            }
            
            // Failed parse: the source property is left untouched.
            return Binding.DoNothing;
        }
    }
}
