/*
 * Turns raw serial bytes into text by swapping each byte's two nibbles and writing it as two
 * uppercase hex digits, e.g. {0x21, 0x43} gives "1234"; an empty list gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Advertisement.Internals
{
    internal static class DecodingHelpers
    {
        public static string DecodeSerialNumber(IReadOnlyList<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var decodedSerialNumberBytes =
                SwapNibblesForBytes(data);

            return
                string.Join("",
                    decodedSerialNumberBytes.Select(a => a.ToString("X2")));
        }

        internal static IEnumerable<byte> SwapNibblesForBytes(IEnumerable<byte> array)
        {
            // For 0xA5, (b << 4) & 0xF0 is 0x50 and b >> 4 is 0x0A, giving 0x5A.
            foreach (var b in array)
                yield return (byte) ((byte) ((b << 4) & 0xF0) | (b >> 4));
        }
    }
}
