/*
 * Encodes a string into exactly size bytes: a longer encoding is cut, possibly mid-character, and
 * a shorter one is padded with zero bytes.
 */
using System;
using System.Text;

namespace CyveZo.Ratatosk
{
    public static class EncodingExtensions
    {
        public static byte[] GetBytes(this Encoding e, string s, int size)
        {
            var encodedString = e.GetBytes(s);

            var result = new byte[size];

            var size2 = Math.Min(result.Length, encodedString.Length);

            Buffer.BlockCopy(encodedString, 0, result, 0, size2);

            return result;
        }
    }
}
