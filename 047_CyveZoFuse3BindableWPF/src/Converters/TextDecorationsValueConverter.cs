/*
 * Builds a WPF TextDecorationCollection from the library's TextDecorations enum for one-way
 * bindings. The incoming value is parsed as the library enum, and each decoration flag it contains
 * adds the matching WPF decorations to a new collection. Writing back to the source is not
 * supported.
 */
using Interfaces = CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// TextDecorationsValueConverter class converts values between:
    /// <see cref="Interfaces.TextDecorations"/> and <see cref="System.Windows.TextDecorationCollection"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.TextDecorations), typeof(System.Windows.TextDecorationCollection))]
    public class TextDecorationsValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Enum.TryParse(value?.ToString(), out Interfaces.TextDecorations convertValue))
            {
                // A new collection is built on each call; a value containing none of the four
                // flags leaves it empty, so the target ends up with no decorations.
                System.Windows.TextDecorationCollection result = new TextDecorationCollection();

                // Flags are checked independently, so a value combining Underline and OverLine
                // yields a collection holding both.
                if (convertValue.HasFlag(Interfaces.TextDecorations.Strikethrough))
                {
                    result.Add(System.Windows.TextDecorations.Strikethrough);
                }
                if (convertValue.HasFlag(Interfaces.TextDecorations.Underline))
                {
                    result.Add(System.Windows.TextDecorations.Underline);
                }
                if (convertValue.HasFlag(Interfaces.TextDecorations.Baseline))
                {
                    result.Add(System.Windows.TextDecorations.Baseline);
                }
                if (convertValue.HasFlag(Interfaces.TextDecorations.OverLine))
                {
                    result.Add(System.Windows.TextDecorations.OverLine);
                }

                return result;
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Target-to-source updates are ignored.
            return Binding.DoNothing;
        }
    }
}
