/*
 * Computes a double from four bound values and a numeric parameter, treating null in any of the
 * first three values as zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Talrelio.Resources
{
	public class SliderCenterLineConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
            double totalLength = System.Convert.ToDouble (parameter);
			double num = (values [0] != null) ? ((double)values [0]) : 0.0;
			double num2 = (values [1] != null) ? ((double)values [1]) : 0.0;
			double num3 = (values [2] != null) ? ((double)values [2]) : 0.0;
			double num4 = (double)values [3];
            double result = 0.0;
            // A zero range returns 0 instead of dividing by zero. For example, parameter 10 with
            // values 0, 20, 200 and 10 gives 10/20*190+5 = 100.
            if (num2 - num != 0.0) {
                result = (totalLength - num) / (num2 - num) * (num3 - num4) + num4 / 2.0;
            }
			return result;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
