using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable SuggestBaseTypeForParameter

namespace CyveZo.Nibelung.Core
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Convert a byte array into a hexadecimal string representation.
        /// </summary>
        /// <param name="data">A byte array.</param>
        /// <param name="prefixHex">Whether to prefix each byte with 0x</param>
        /// <returns>A string representation of the hexadecimal data.</returns>
        /// <remarks>
        /// Inspired by https://stackoverflow.com/questions/311165/how-do-you-convert-a-byte-array-to-a-hexadecimal-string-and-vice-versa/24343727#24343727
        /// </remarks>
        public static string ToHexString(this byte[] data, bool prefixHex = false)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            
            // Each byte takes two hex digits, with ", " between bytes, plus two brackets. For
            // example, 3 bytes give 3*4-2+2 = 12 chars, as in "[01, 02, 03]". Empty input gives
            // "[]".
            int size = Math.Max(data.Length * 4 - 2, 0) + 2;
            // The optional "0x" adds two chars per byte.
            if (prefixHex) size += data.Length * 2;
            char[] val = new char[size];
            int i = 1;
            val[0] = '[';
            // The first byte's prefix goes here, and later bytes get theirs after the separator.
            if (prefixHex && data.Length > 0)
            {
                val[i++] = '0';
                val[i++] = 'x';

            }
            for (int j = 0; j < data.Length; j++)
            {
                if (j > 0)
                {
                    val[i++] = ',';
                    val[i++] = ' ';
                    if (prefixHex)
                    {
                        val[i++] = '0';
                        val[i++] = 'x';
                    }
                }
                int nibble = data[j] >> 4;
                // If the nibble is below 10, the shift yields -1 and the mask gives -7, so 48+n is
                // '0'..'9'. Otherwise 55+n is 'A'..'F'. For example, 0x3C gives '3' and 'C'.
                val[i++] = (char) (55 + nibble + (((nibble - 10) >> 31) & -7));
                nibble = data[j] & 0xF;
                val[i++] = (char) (55 + nibble + (((nibble - 10) >> 31) & -7));
            }
            // The last slot is always left for the closing bracket, because size counts both
            // brackets.
            val[i] = ']';
            return new string(val);
        }
        
        /// <summary>
        /// Convert a byte array into a hexadecimal string representation.
        /// </summary>
        /// <param name="data">A byte array.</param>
        /// <param name="prefixHex">Whether to prefix each byte with 0x</param>
        /// <returns>A string representation of the hexadecimal data.</returns>
        public static string ToHexString(this IEnumerable<byte> data, bool prefixHex = false)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            string prefix = prefixHex ? "0x" : "";
            // Uses uppercase two-digit hex, the same as the array overload, so the output matches.
            return "[" + string.Join(", ", data.Select(b => prefix + b.ToString("X2"))) + "]";
        }
        
        /// <summary>
        /// Convert a byte array into a hexadecimal string representation.
        /// </summary>
        /// <param name="data">A byte array.</param>
        /// <param name="prefixHex">Whether to prefix each byte with 0x</param>
        /// <returns>A string representation of the hexadecimal data.</returns>
        public static string ToHexString(this IReadOnlyCollection<byte> data, bool prefixHex = false)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            string prefix = prefixHex ? "0x" : "";
            return "[" + string.Join(", ", data.Select(b => prefix + b.ToString("X2"))) + "]";
        }

        /// <summary>
        /// Generate a pretty printable string
        /// </summary>
        /// <param name="timeout">Timeout value</param>
        /// <returns>A human readable string</returns>
        public static string TimeoutToString(this TimeSpan timeout)
        {
            // A zero timeout is shown as blocking. Other values, negative included, print as
            // milliseconds, so 1.5 s gives "1500 ms".
            return timeout != TimeSpan.Zero ? $"{timeout.TotalMilliseconds} ms" : "[Blocking]";
        }
    }
}
