/*
 * Maps the library's TextWrapping enum to WPF's TextWrapping and back for bindings. Both methods
 * stringify the incoming value, parse it as the source enum, and switch over Wrap,
 * WrapWithOverflow and NoWrap to select the matching member. When parsing fails, including for
 * null, they return Binding.DoNothing, so no value is written to the other side.
 */
using Interfaces = CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// TextWrappingValueConverter class converts values between:
    /// <see cref="Interfaces.TextWrapping"/> and <see cref="System.Windows.TextWrapping"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.TextWrapping), typeof(System.Windows.TextWrapping))]
    public class TextWrappingValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Enum.TryParse(value?.ToString(), out Interfaces.TextWrapping convertValue))
            {
                // NoWrap remains the result for a value that parses but hits no case, such as
                // numeric text like "5".
                System.Windows.TextWrapping result = System.Windows.TextWrapping.NoWrap;

                switch (convertValue)
                {
                    case Interfaces.TextWrapping.Wrap:
                        result = System.Windows.TextWrapping.Wrap;
                        break;
                    case Interfaces.TextWrapping.WrapWithOverflow:
                        result = System.Windows.TextWrapping.WrapWithOverflow;
                        break;
                    case Interfaces.TextWrapping.NoWrap:
                        result = System.Windows.TextWrapping.NoWrap;
                        break;
                }

                return result;
            }

            // Reached for null or unparsable text; the binding engine skips the update.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(Enum.TryParse(value?.ToString(), out System.Windows.TextWrapping convertValue))
            {
                // Nullable, so an unmatched parsed WPF value is returned as null instead of being
                // mapped to NoWrap.
                Interfaces.TextWrapping? result = null;

                switch (convertValue)
                {
                    case System.Windows.TextWrapping.Wrap:
                        result = Interfaces.TextWrapping.Wrap;
                        break;
                    case System.Windows.TextWrapping.WrapWithOverflow:
                        result = Interfaces.TextWrapping.WrapWithOverflow;
                        break;
                    case System.Windows.TextWrapping.NoWrap:
                        result = Interfaces.TextWrapping.NoWrap;
                        break;
                }

                return result;
            }

            // Failed parse: the source keeps its current value.
            return Binding.DoNothing;
        }
    }
}
