/*
 * Converts between a bound value and a bool by checking whether the value equals the converter
 * parameter, and converts back to the parameter when the bool is true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.AutoREMControls
{
	public class EnumToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A false value returns Binding.DoNothing, so clearing a bound control leaves the
			// source unchanged instead of writing a value back.
			return value.Equals(true) ? parameter : Binding.DoNothing;
		}
	}
}
