using System;

namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Timestamps as the devices and hosts store them: whole seconds since 1970-01-01 UTC in 32 bits,
    /// 0 meaning no timestamp.
    /// </summary>
    public static class DateTimeOffsetExtension
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC; 0 for a time before then, uint.MaxValue past the 32-bit range.
        /// </summary>
        public static uint ToUInt32(this DateTimeOffset date)
        {
            var seconds = date.ToUnixTimeSeconds();
            return seconds <= 0 ? 0u : seconds >= uint.MaxValue ? uint.MaxValue : (uint)seconds;
        }

        /// <summary>
        /// The UTC time the given seconds since 1970-01-01 UTC name.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffset(this uint seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds);
        }

        /// <summary>
        /// The timestamp that marks an instrument sold: the first stored second after 0 (no
        /// timestamp), so every real trial date lies after it.
        /// </summary>
        public static DateTimeOffset SoldDate()
        {
            return 1u.ToDateTimeOffset();
        }

        /// <summary>
        /// A UTC offset in one byte: signed quarter hours (UTC+05:30 is 22).
        /// </summary>
        public static byte EncodeOffsetAsByte(this TimeSpan offset)
        {
            return unchecked((byte)(sbyte)(offset.Ticks / TimeSpan.FromMinutes(15).Ticks));
        }

        /// <summary>
        /// The UTC offset that EncodeOffsetAsByte stored in the byte.
        /// </summary>
        public static TimeSpan DecodeOffsetFromByte(byte value)
        {
            return TimeSpan.FromMinutes(unchecked((sbyte)value) * 15);
        }
    }
}
