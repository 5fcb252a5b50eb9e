/*
 * Converts the library's FontWeight enum to WPF's FontWeight values and back. Convert parses the
 * input's string form into the enum and picks the FontWeights constant of the same name.
 * ConvertBack walks an if-chain of equality tests against those constants and returns a nullable
 * enum. Several WPF names share one weight, so the reverse mapping is many-to-one: a round trip
 * keeps the weight but may change the enum name.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    [ValueConversion(typeof(FontWeight), typeof(System.Windows.FontStyles))]
    public class FontWeightValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parse works by case-sensitive member name or by number, so a string such as
            // "Bold" and the enum value itself both work. Null, an empty string or an unknown name
            // fail.
            if (Enum.TryParse<FontWeight>(value?.ToString(), out FontWeight fontWeight))
            {
                // This stays Normal only when the parse yields a number that is not one of the
                // listed members.
                System.Windows.FontWeight target = System.Windows.FontWeights.Normal;
                switch (fontWeight)
                {
                    case FontWeight.Thin:
                        target = System.Windows.FontWeights.Thin;
                        break;
                    case FontWeight.ExtraLight:
                        target = System.Windows.FontWeights.ExtraLight;
                        break;
                    case FontWeight.UltraLight:
                        target = System.Windows.FontWeights.UltraLight;
                        break;
                    case FontWeight.Light:
                        target = System.Windows.FontWeights.Light;
                        break;
                    case FontWeight.Normal:
                        target = System.Windows.FontWeights.Normal;
                        break;
                    case FontWeight.Regular:
                        target = System.Windows.FontWeights.Regular;
                        break;
                    case FontWeight.Medium:
                        target = System.Windows.FontWeights.Medium;
                        break;
                    case FontWeight.DemiBold:
                        target = System.Windows.FontWeights.DemiBold;
                        break;
                    case FontWeight.SemiBold:
                        target = System.Windows.FontWeights.SemiBold;
                        break;
                    case FontWeight.Bold:
                        target = System.Windows.FontWeights.Bold;
                        break;
                    case FontWeight.ExtraBold:
                        target = System.Windows.FontWeights.ExtraBold;
                        break;
                    case FontWeight.UltraBold:
                        target = System.Windows.FontWeights.UltraBold;
                        break;
                    case FontWeight.Black:
                        target = System.Windows.FontWeights.Black;
                        break;
                    case FontWeight.Heavy:
                        target = System.Windows.FontWeights.Heavy;
                        break;
                    case FontWeight.ExtraBlack:
                        target = System.Windows.FontWeights.ExtraBlack;
                        break;
                    case FontWeight.UltraBlack:
                        target = System.Windows.FontWeights.UltraBlack;
                        break;
                }
                return target;
            }
            // Binding.DoNothing leaves the target property at its current value instead of writing
            // a default.
            return Binding.DoNothing;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is nullable so that an unmatched weight can be reported as null rather
            // than as a guessed member.
            FontWeight? newValue = null;
            if (value != null)
            {
                // This is an unboxing cast, so a non-null value of any other type throws
                // InvalidCastException here.
                System.Windows.FontWeight wpfFontWeight = (System.Windows.FontWeight)value;
                // WPF FontWeight equality compares the numeric weight, so the first test that
                // matches wins. ExtraLight and UltraLight are both 200, so an UltraLight weight
                // comes back as ExtraLight. In the same way, Regular returns Normal (400),
                // SemiBold returns DemiBold (600), UltraBold returns ExtraBold (800), Heavy
                // returns Black (900) and UltraBlack returns ExtraBlack (950).
                if (wpfFontWeight == System.Windows.FontWeights.Thin)
                {
                    newValue = FontWeight.Thin;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.ExtraLight)
                {
                    newValue = FontWeight.ExtraLight;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.UltraLight)
                {
                    newValue = FontWeight.UltraLight;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Light)
                {
                    newValue = FontWeight.Light;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Normal)
                {
                    newValue = FontWeight.Normal;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Medium)
                {
                    newValue = FontWeight.Medium;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Regular)
                {
                    newValue = FontWeight.Regular;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.DemiBold)
                {
                    newValue = FontWeight.DemiBold;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.SemiBold)
                {
                    newValue = FontWeight.SemiBold;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Bold)
                {
                    newValue = FontWeight.Bold;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.ExtraBold)
                {
                    newValue = FontWeight.ExtraBold;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.UltraBold)
                {
                    newValue = FontWeight.UltraBold;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Black)
                {
                    newValue = FontWeight.Black;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.Heavy)
                {
                    newValue = FontWeight.Heavy;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.ExtraBlack)
                {
                    newValue = FontWeight.ExtraBlack;
                }
                else if (wpfFontWeight == System.Windows.FontWeights.UltraBlack)
                {
                    newValue = FontWeight.UltraBlack;
                }
            }
            // This is null for null input and for any weight that is not one of the named
            // constants, such as a custom weight of 350.
            return newValue;
        }
    }
}
