/*
 * Formats a string with the current culture, rejecting a null format with an ArgumentNullException
 * that names the parameter.
 */
using System;
using System.Globalization;

namespace CyveZo.Ratatosk.Helpers
{
	internal static class ExceptionHelpers
	{
		public static string SafeStringFormat(this string format, params object[] args)
		{
			if (format == null)
			{
				throw new ArgumentNullException("format");
			}
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
