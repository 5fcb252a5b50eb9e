using System;
using System.Globalization;

namespace CyveZo.Fuse3.Analytics.Data.Extensions
{
    /// <summary>
    /// Static extension class for strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the string equivalent of the value that is 
        /// an integral or real number.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="provider">The format provider.</param>
        /// <returns></returns>
        public static string ToStringFromObject(this object value, IFormatProvider provider = null)
        {
            // Without a provider, formatting uses the invariant culture, so numbers and dates do
            // not depend on the machine's locale.
            if (provider == null)
            {
                provider = CultureInfo.InvariantCulture;
            }

            string result = null;

            if (value != null)
            {
                // IConvertible covers strings and primitives. For example, 1.5 gives "1.5" under
                // the invariant culture.
                var convertible = value as IConvertible;
                if (convertible != null)
                {
                    result = convertible.ToString(provider);
                }
                else
                {
                    // IFormattable covers types such as Guid and DateTimeOffset, which format with
                    // their default format and the provider.
                    var formattable = value as IFormattable;
                    if (formattable != null)
                    {
                        result = formattable.ToString(null, provider);
                    }
                    else
                    {
                        // Any other object uses its own ToString, where the provider has no
                        // effect.
                        result = value.ToString();
                    }

                }
            }
            // This is null only when the value is null.
            return result;
        }
    }
}
