/*
 * Marker attribute with no data, allowed once per method and not inherited.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public sealed class CalibrationValidationAttribute : Attribute
	{
		public CalibrationValidationAttribute()
		{
		}
	}
}
