/*
 * Lets a WPF binding treat an enum as a boolean, with the converter parameter naming the enum
 * member.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse2.TSG.Converters
{
	public class EnumToBooleanConverter : IValueConverter
	{
		#region Public Methods

		/// <summary>
		/// True when value has the parameter's flag bits set, so a zero-valued parameter matches
		/// any value.
		/// </summary>
		public object Convert(object? value, Type targetType, object? parameter, CultureInfo? culture)
			=> ((Enum)value!).HasFlag((Enum)parameter!);
	
		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo? culture)
			=> value!.Equals(true) ? parameter! : Binding.DoNothing;
	
		#endregion
	}
}
