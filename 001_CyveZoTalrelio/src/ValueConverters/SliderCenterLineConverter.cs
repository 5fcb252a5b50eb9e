/*
 * Gives the x-position along a slider track of the value passed as parameter, from the slider's
 * minimum, maximum, width and thumb width.
 */
using System;
using System.Windows.Data;

namespace CyveZo.Talrelio.ValueConverters
{
    public class SliderCenterLineConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double centerFactor = System.Convert.ToDouble(parameter);

            double minValue = values[0] != null ? (double)values[0] : 0;
            double maxValue = values[1] != null ? (double)values[1] : 0;
            double width = values[2] != null ? (double)values[2] : 0;
            double thumbWidth = (double)values[3];

            double xAxisPosition = 0;

            // A zero range keeps the position at 0.
            if (maxValue - minValue != 0)
            {
                // Range 0 to 10, width 110, thumb 10 and parameter 5 give 5/10*100+5 = 55, the
                // thumb's centre at 5.
                xAxisPosition = (centerFactor - minValue) / (maxValue - minValue) * (width - thumbWidth) + thumbWidth / 2;
            }

            return xAxisPosition;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
