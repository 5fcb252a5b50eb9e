/*
 * Formats with the current culture and rejects a null format; a format whose placeholders exceed
 * the arguments still throws FormatException.
 */
using System;
using System.Globalization;

namespace CyveZo.Nibelung.Core
{
    internal class ExceptionHelpers
    {
        public static string SafeStringFormat(string format, params object[] args)
        {
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
