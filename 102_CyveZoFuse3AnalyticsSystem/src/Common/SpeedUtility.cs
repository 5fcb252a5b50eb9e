using System.Globalization;

namespace CyveZo.Fuse3.Analytics.System.Common
{
    public static class SpeedUtility
    {
        public static readonly string[] SpeedSuffixes = { string.Empty, "K", "M", "G", "T" };

        /// <summary>
        /// Formats a rate (bits or cycles per second) with a decimal (1000-based) prefix, e.g.
        /// "1.5 G".
        /// </summary>
        public static string GetSpeedWithSuffix(long value, int decimalPlaces = 1)
        {
            if (value < 0)
            {
                return "-" + GetSpeedWithSuffix(-value, decimalPlaces);
            }

            int index = 0;
            decimal newValue = value;
            while (newValue >= 1000 && index < SpeedSuffixes.Length - 1)
            {
                newValue /= 1000;
                index++;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:n" + decimalPlaces + "} {1}", newValue, SpeedSuffixes[index]).TrimEnd();
        }
    }
}
