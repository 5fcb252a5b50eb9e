/*
 * Turns a value's text, such as a color name or a #-prefixed hex code, into a SolidColorBrush,
 * falling back to black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Extended.WPF.Converters
{
    public class StringToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Black is the result for null, whitespace or unparsable text, and it is the shared
            // frozen brush rather than a new one.
            SolidColorBrush solidColorBrush = Brushes.Black;
            if (value != null)
            {
                string s = value.ToString();
                if (!string.IsNullOrWhiteSpace(s))
                {
                    Color? c = null;
                    try
                    {
                        // Text that is not a color throws here; the catch swallows it, so c stays
                        // null and the black default is kept.
                        c = ColorConverter.ConvertFromString(s) as Color?;
                    }
                    catch { }

                    if (c.HasValue)
                    {
                        solidColorBrush = new SolidColorBrush(c.Value);
                    }
                }
            }
            return solidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one direction is supported: a brush is never turned back into text.
            return null;
        }
    }
}
