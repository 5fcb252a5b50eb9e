/*
 * Converts the library's FontStyle enum to WPF's FontStyle values and back. Convert parses the
 * value's string form and returns DependencyProperty.UnsetValue when that fails. ConvertBack
 * compares the value against the three FontStyles constants and returns a nullable enum.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using FontStyle = CyveZo.Fuse3.Bindable.Interfaces.FontStyle;
using WpfFontStyle = System.Windows.FontStyle;
using WpfFontStyles = System.Windows.FontStyles;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(FontStyle), typeof(FontStyles))]
    public class FontStyleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Enum.TryParse<FontStyle>(value?.ToString(), out FontStyle fontStyle))
            {
                // Normal is the result when the parsed value is none of the three cases, for
                // example an undefined numeric value.
                WpfFontStyle target = WpfFontStyles.Normal;
                switch (fontStyle)
                {
                    case FontStyle.Normal:
                        target = WpfFontStyles.Normal;
                        break;
                    case FontStyle.Oblique:
                        target = WpfFontStyles.Oblique;
                        break;
                    case FontStyle.Italic:
                        target = WpfFontStyles.Italic;
                        break;
                }
                return target;
            }
            return DependencyProperty.UnsetValue;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FontStyle? newValue = null;
            if (value != null)
            {
                // A non-null value that is not a WPF FontStyle makes this unboxing cast throw
                // InvalidCastException.
                WpfFontStyle wpfFontStyle = (WpfFontStyle)value;
                if (wpfFontStyle == WpfFontStyles.Normal)
                {
                    newValue = FontStyle.Normal;
                }
                else if (wpfFontStyle == WpfFontStyles.Oblique)
                {
                    newValue = FontStyle.Oblique;
                }
                else if (wpfFontStyle == WpfFontStyles.Italic)
                {
                    newValue = FontStyle.Italic;
                }
            }
            // This is null when the input was null or matched none of Normal, Oblique or Italic.
            return newValue;
        }
    }
}
