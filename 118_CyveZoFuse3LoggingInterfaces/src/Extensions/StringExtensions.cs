/*
 * Formats any object as a string that does not depend on culture, using the invariant culture
 * unless a provider is given; null input yields null, not an empty string.
 */
using System;

namespace CyveZo.Fuse3.Logging.Interfaces.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Convert to string from object, null handled
        /// </summary>
        /// <param name="value"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static string ToStringFromObject(this object value, IFormatProvider provider = null)
        {
            if (provider == null)
            {
                provider = System.Globalization.CultureInfo.InvariantCulture;
            }

            string result = null;
            if (value != null)
            {
                // Provider-aware interfaces are tried first, so for example 1.5 always gives
                // "1.5". Other types fall back to plain ToString, which ignores the provider.
                if (value is IConvertible convertible) result = convertible.ToString(provider);
                else if (value is IFormattable formattable) result = formattable.ToString(null, provider);
                else result = value.ToString();
            }
            return result;
        }
    }
}
