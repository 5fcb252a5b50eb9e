/*
 * Turns a Grid and a Rect inside it into a Thickness whose sides are the gaps between the rect and
 * the grid's edges, so an element given that margin inside the grid fills exactly the rect. Any
 * other input gives a zero Thickness, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyveZo.Fuse2.GainAdjustment.Converters;

public class ProgressBarMarginConverter : IMultiValueConverter
{
    public Object Convert(Object[] values, Type targetType, Object parameter,
        CultureInfo culture)
    {
        var leftMargin = 0d;
        var topMargin = 0d;
        var rightMargin = 0d;
        var bottomMargin = 0d;

        if (values is not null && values.Length == 2 && values[0] is Grid notchGrid && values[1] is Rect currentNotchRect)
        {
            leftMargin = currentNotchRect.Left;
            topMargin = currentNotchRect.Top;
            // Right and bottom gaps come from the grid's rendered size: a width of 200 and a rect
            // right edge of 150 give a right margin of 50.
            rightMargin = notchGrid.ActualWidth - currentNotchRect.Right;
            bottomMargin = notchGrid.ActualHeight - currentNotchRect.Bottom;
        }

        return new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
    }

    public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
