/*
 * Returns a new array holding length bytes copied from data starting at offset.
 */
using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    internal static class ByteExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] SubArray(this byte[] data, int offset, int length)
        {
            var result = new byte[length];
            // Buffer.BlockCopy throws ArgumentException when offset plus length exceeds the
            // source.
            Buffer.BlockCopy(data, offset, result, 0, length);
            return result;
        }
    }
}
