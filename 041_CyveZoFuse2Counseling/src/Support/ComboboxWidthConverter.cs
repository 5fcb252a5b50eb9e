/*
 * Computes a combo box width wide enough for its longest item text. A multi-binding supplies the
 * ComboBox, its ObjectName items, a text box width and a margin. The result is the widest measured
 * item plus that width plus the margin's left and right parts. A wrong value count or type yields
 * NaN, which WPF treats as automatic width.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Counseling.Support
{
    public class ComboBoxWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values?.Length != 4 || !(values[0] is ComboBox combobox) ||
                !(values[1] is IEnumerable<ObjectName> itemsSource) || !(values[2] is double textBoxWidth) || !(values[3] is Thickness textBoxMargin))
            {
                return double.NaN;
            }

            var widthOfLongestItem = 0d;

            var typeface = new Typeface(combobox.FontFamily, combobox.FontStyle, combobox.FontWeight, combobox.FontStretch);
            foreach (var item in itemsSource)
            {
                // Each item is measured with the combo box's own font, flow direction, brush and
                // DPI, so the width matches what it renders; an empty item list leaves the widest
                // width at 0.
                var text = new FormattedText(item.StringValue, CultureInfo.CurrentUICulture, combobox.FlowDirection, typeface, combobox.FontSize, combobox.Foreground, VisualTreeHelper.GetDpi(combobox).PixelsPerDip);
                if (text.Width > widthOfLongestItem)
                {
                    widthOfLongestItem = text.Width;
                }
            }

            var comboboxMargin = (Thickness)values[3];
            return widthOfLongestItem + (double)values[2] + comboboxMargin.Left +  comboboxMargin.Right;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The width is computed one way only; writing back is refused.
            throw new NotSupportedException();
        }
    }
}
