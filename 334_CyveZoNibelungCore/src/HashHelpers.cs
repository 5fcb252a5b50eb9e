/*
 * Computes a 32-bit hash of a byte sequence: an FNV-1a pass using the standard offset basis and
 * prime, then shift-add-xor steps that spread the bits further.
 */
using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core
{
    internal static class HashHelpers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ComputeHash(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // unchecked lets the multiplications and shifts wrap instead of throwing; an empty
            // array skips the loop, so only the offset basis is mixed.
            unchecked
            {
                const int prime = 16777619;
                var hash = (int)2166136261;

                for (var i = 0; i < data.Length; i++)
                {
                    hash = (hash ^ data[i]) * prime;
                }

                hash += hash << 13;
                hash ^= hash >> 7;
                hash += hash << 3;
                hash ^= hash >> 17;
                hash += hash << 5;
                return hash;
            }
        }
    }
}
