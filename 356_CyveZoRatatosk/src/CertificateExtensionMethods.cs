/*
 * Reads a six-byte certificate timestamp (a 16-bit year, then month, day, hour and minute bytes)
 * and turns it into a DateTime.
 */
using System;
using System.IO;

namespace CyveZo.Ratatosk
{
    internal static class CertificateExtensionMethods
    {
        /// <summary>
        /// Reads a Certificate DateTime field from the reader, setting the reader ahead 6 bytes
        /// </summary>
        public static DateTime ReadCertificateDateTime(this BinaryReader r)
        {
            Int16 year = r.ReadInt16();
            byte month = r.ReadByte();
            byte day = r.ReadByte();
            byte hour = r.ReadByte();
            byte minute = r.ReadByte();

            // Year 0 would make the DateTime constructor throw, so this exact pattern maps to
            // DateTime.MinValue.
            if (year == 0 &&
                month == 1 &&
                day == 1 &&
                hour == 1 &&
                minute == 0)
            {
                return DateTime.MinValue;
            }

            // Seconds are always zero; any other out-of-range field, such as month 13, throws
            // ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hour, minute, 0);
        }
    }
}
