/*
 * Formats a byte count as text in binary-scaled units with a fixed number of decimals.
 */
using System.Globalization;

namespace CyveZo.Fuse3.Management.ManagementObjects
{
    public static class SizeUtility
    {
        public static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        // A decimalPlaces value less than 1 will return empty string
        public static string GetSizeWithSuffix(long value, int decimalPlaces = 1)
        {
            string retString = string.Empty;

            if (decimalPlaces > 0)
            {
                if (value < 0)
                {
                    // Negative sizes format their magnitude and prefix a minus sign.
                    retString = "-" + GetSizeWithSuffix(-value, decimalPlaces);
                }
                else if (value == 0)
                {
                    // Zero is handled apart because Math.Log(0) is negative infinity.
                    retString = string.Format("{0:n" + decimalPlaces + "} bytes", 0);
                }
                else
                {
                    // The base-1024 logarithm picks the unit: 1536 gives index 1, and 1536 / 1024
                    // = 1.5, shown as "1.5 KB".
                    int index = (int)Math.Log(value, 1024);
                    decimal newValue = value / (decimal)(1L << (index * 10));
                    // We have to deal with rounding up to an integer (eg: "1000.1 KB")
                    if (decimal.Round(newValue, decimalPlaces) >= 1000)
                    {
                        // For example 1048000 bytes is 1023.4375 KB, which rounds to at least
                        // 1000, so it moves to 0.9994... MB and shows as "1.0 MB".
                        index += 1;
                        newValue /= 1024;
                    }
                    retString = string.Format(CultureInfo.InvariantCulture, "{0:n" + decimalPlaces + "} {1}", newValue, SizeSuffixes[index]);
                }
            }
            return retString;
        }
    }
}
