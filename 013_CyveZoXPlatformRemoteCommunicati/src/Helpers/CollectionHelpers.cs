using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Helpers
{
    /// <summary>
    /// Extension helpers that render bytes as bracketed, comma-separated uppercase hex, for example
    /// [0A, FF] or [0x0A, 0xFF].
    /// </summary>
    internal static class CollectionHelpers
    {
        /// <summary>
        /// Returns an hex string representation of a collection
        /// </summary>
        /// <param name="data">Data to convert to hex string</param>
        /// <param name="prefixHex">If true, each byte will be prefixed by '0x'</param>
        /// <returns>Hex string representation of a collection</returns>
        /// <exception cref="ArgumentNullException">The collection is null</exception>
        public static string ToHexString(this IEnumerable<byte> data, bool prefixHex = false)
        {
            if(data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // An empty collection yields "[]", and the prefix is never added to that case.
            string prefix = prefixHex ? "0x" : "";

            return $"[{string.Join(", ", data.Select(b => prefix + b.ToString("X2")))}]";
        }

        /// <summary>
        /// Returns an hex string representation of a satic array
        /// </summary>
        /// <param name="data">Data to convert to hex string</param>
        /// <param name="prefixHex">If true, each byte will be prefixed by '0x'</param>
        /// <returns>Hex string representation of a satic array</returns>
        /// <exception cref="ArgumentNullException">The array is null</exception>
        public static string ToHexString(this Byte[] data, bool prefixHex = false)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            //Length of how many characters the final string will be
            int length = Math.Max(data.Length * 4 - 2, 0) + 2;

            // With the prefix, each byte adds two more characters for "0x".
            if (prefixHex)
                length += data.Length * 2;

            var c = new Char[length];

            int b;

            int c_index = 1;
            c[0] = '[';

            // The first byte's prefix is written here because the loop only adds a separator and
            // prefix before later bytes. The check skips it for an empty array, which was given no
            // room for it.
            if (prefixHex && data.Length != 0)
            {
                c[c_index++] = '0';
                c[c_index++] = 'x';
            }

            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    c[c_index++] = ',';
                    c[c_index++] = ' ';
                    if (prefixHex)
                    {
                        c[c_index++] = '0';
                        c[c_index++] = 'x';
                    }

                }

                b = data[i] >> 4;


                // This is a branch-free nibble to ASCII conversion. For b below 10, (b-10)>>31 is
                // -1, so -7 is added: 55+3-7 = 48+3 = '3'. For b of 10 or more, the shift gives 0:
                // 55+11 = 66 = 'B'.
                c[c_index++] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = data[i] & 0xF;
                c[c_index++] = (char)(55 + b + (((b - 10) >> 31) & -7));

            }
            // c_index now equals length-1, so the closing bracket fills the last slot.
            c[c_index] = ']';

            return new string(c);
        }

        /// <summary>
        /// Returns an hex string representation of a collection
        /// </summary>
        /// <param name="data">Data to convert to hex string</param>
        /// <param name="prefixHex">If true, each byte will be prefixed by '0x'</param>
        /// <returns>Hex string representation of a collection</returns>
        /// <exception cref="ArgumentNullException">The collection is null</exception>
        public static string ToHexString(this IReadOnlyCollection<byte> data, bool prefixHex = false)
        {
            // This overload exists so IReadOnlyCollection arguments bind here and not ambiguously.
            // The output matches the IEnumerable overload.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            string prefix = prefixHex ? "0x" : "";

            return $"[{string.Join(", ", data.Select(b => prefix + b.ToString("X2")))}]";
        }
    }
}
