/*
 * Copies a byte-array slice. If offset plus length reaches the end, Skip/Take returns only the
 * bytes that exist, so offset 8 and length 10 in a 12-byte array yield 4 bytes; otherwise
 * Buffer.BlockCopy copies exactly length bytes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core
{
    internal static class ByteExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] SubArray(this byte[] data, int offset, int length)
        {
            if (length + offset >= data.Length)
            {
                return data.Skip(offset).Take(length).ToArray();
            }

            var result = new byte[length];
            Buffer.BlockCopy(data, offset, result, 0, length);
            return result;
        }
    }
}
