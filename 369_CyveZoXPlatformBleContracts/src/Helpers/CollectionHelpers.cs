/*
 * Formats byte sequences as bracketed, comma-separated, two-digit uppercase hex, such as [01, AB],
 * with an optional 0x before each byte. Three overloads exist, and C# picks one by the static type
 * of the receiver. A byte[] uses the hand-built char buffer. An IReadOnlyCollection<byte>, like
 * the Data of the notification and indication event args, uses the String.Join version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveZo.XPlatform.Ble.Contracts.Helpers
{
    internal static class CollectionHelpers
    {
        public static string ToHexString(this IEnumerable<byte> data, bool prefixHex = false)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var prefix = prefixHex ? "0x" : "";
            return CultureInfo.InvariantCulture + "[" + String.Join(", ", data.Select(b => prefix + b.ToString("X2", CultureInfo.InvariantCulture))) + "]";
        }

        public static string ToHexString(this byte[] data, bool prefixHex = false)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Each byte takes two digits, and ", " goes between bytes, plus two brackets: three
            // bytes give 4*3-2+2 = 12 chars, "[01, AB, FF]"; an empty array gives Max(-2,0)+2 = 2,
            // "[]".
            var stringLength = Math.Max(data.Length * 4 - 2, 0) + 2;
            if (prefixHex)
                stringLength += data.Length * 2;
            var c = new char[stringLength];
            var currentIndex = 1;
            c[0] = '[';
            // The first byte's prefix is written here, because the loop only adds prefixes after
            // separators.
            if (prefixHex && data.Length > 0)
            {
                c[currentIndex++] = '0';
                c[currentIndex++] = 'x';
            }
            for (var i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    c[currentIndex++] = ',';
                    c[currentIndex++] = ' ';
                    if (prefixHex)
                    {
                        c[currentIndex++] = '0';
                        c[currentIndex++] = 'x';
                    }
                }
                // See http://stackoverflow.com/a/14333437 and its link for details
                var nibble = data[i] >> 4;
                // (nibble-10)>>31 is -1 below ten and 0 otherwise, so adding the &-7 term gives
                // 48+nibble ('0'-'9') or 55+nibble ('A'-'F'); for nibble 3 that is 51, '3', and
                // for 11 it is 66, 'B'.
                c[currentIndex++] = (char)(55 + nibble + ((nibble - 10) >> 31 & -7));
                nibble = data[i] & 0xF;
                c[currentIndex++] = (char)(55 + nibble + ((nibble - 10) >> 31 & -7));
            }
            c[currentIndex] = ']';
            return new string(c);
        }

        public static string ToHexString(this IReadOnlyCollection<byte> data, bool prefixHex = false)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var prefix = prefixHex ? "0x" : "";
            return "[" + String.Join(", ", data.Select(b => prefix + b.ToString("X2", CultureInfo.InvariantCulture))) + "]";
        }
    }
}
