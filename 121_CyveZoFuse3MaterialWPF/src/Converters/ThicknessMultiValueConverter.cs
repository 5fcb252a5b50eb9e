/*
 * Builds a WPF Thickness from one, two or four bound values, each turned into a number by
 * GetValue. Any other count, or a null array, gives UnsetValue. Conversion back throws
 * NotSupportedException.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class ThicknessMultiValueConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null)
        {
            Thickness thickness = new Thickness();
            double currentValue = 0;

            switch (values.Length)
            {
                case 1:
                    currentValue = GetValue(values[0]);
                    thickness.Left = thickness.Top = thickness.Right = thickness.Bottom = currentValue;
                    break;
                // Two values set the horizontal sides first, then the vertical ones. For example,
                // { 8, 4 } gives Left and Right 8, and Top and Bottom 4.
                case 2:
                    currentValue = GetValue(values[0]);
                    thickness.Left = thickness.Right = currentValue;
                    currentValue = GetValue(values[1]);
                    thickness.Top = thickness.Bottom = currentValue;
                    break;
                // Four values follow Thickness's own order of Left, Top, Right, Bottom.
                case 4:
                    currentValue = GetValue(values[0]);
                    thickness.Left = currentValue;
                    currentValue = GetValue(values[1]);
                    thickness.Top = currentValue;
                    currentValue = GetValue(values[2]);
                    thickness.Right = currentValue;
                    currentValue = GetValue(values[3]);
                    thickness.Bottom = currentValue;
                    break;
                default:
                    return DependencyProperty.UnsetValue;
            }

            return thickness;
        }

        return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Turns one bound value into a double. A MaterialValues enum gives its integer value. Anything
    /// else is parsed from its ToString text using the current culture. Null, blank or unparsable
    /// text gives 0.
    /// </summary>
    private double GetValue(object o)
    {
        double convertedValue = 0;

        if (o != null)
        {
            if (o is MaterialValues) // Handle enum
            {
                MaterialValues val = (MaterialValues)o;

                convertedValue = (int)val;
            }
            else
            {
                string valueString = o.ToString();

                if (!string.IsNullOrWhiteSpace(valueString))
                {
                    // A failed parse sets convertedValue to 0, so no further check is needed; a
                    // comma decimal is read according to the current culture, unlike the invariant
                    // parsing in RandomMultiplicationConverter.
                    double.TryParse(valueString, out convertedValue);
                }
            }
        }

        return convertedValue;
    }
}
