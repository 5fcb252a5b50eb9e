/*
 * Converts any value to culture-independent text for model properties and registry values.
 */
using System.Globalization;

namespace CyveZo.Fuse3.Management.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null input gives null; without a provider the invariant culture is used, so 1.5 renders
        /// as "1.5" on any machine.
        /// </summary>
        public static string? ToObjectString(this object? value, IFormatProvider? provider = null)
        {
            if (provider == null)
            {
                provider = System.Globalization.CultureInfo.InvariantCulture;
            }

            string? retValue = null;

            if (value != null)
            {
                // Types with both interfaces, such as numbers and DateTime, take this branch;
                // TimeSpan, which has only IFormattable, takes the next.
                if (value is IConvertible convertible)
                {
                    retValue = convertible.ToString(provider);
                }
                else if (value is IFormattable formattable)
                {
                    retValue = formattable.ToString(null, provider);
                }
                else
                {
                    retValue = value.ToString();
                }
            }

            return retValue;
        }
    }
}
