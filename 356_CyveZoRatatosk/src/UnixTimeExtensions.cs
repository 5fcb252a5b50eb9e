using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Dates that the devices store as seconds since 1970-01-01 UTC.
    /// </summary>
    public static class UnixTimeExtensions
    {
        /// <summary>
        /// The moment, in UTC, that the given number of seconds since 1970-01-01 UTC stands for.
        /// </summary>
        public static DateTimeOffset ToUniversalTime(this long secondsSinceEpoch)
        {
            return DateTimeOffset.FromUnixTimeSeconds(secondsSinceEpoch);
        }
    }
}
