using System;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// Time stamps that instruments store as seconds since 1970-01-01 UTC.
    /// </summary>
    internal static class UTCExtensions
    {
        public static DateTimeOffset ToUniversalTime(this long unixTimeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp);
        }
    }
}
