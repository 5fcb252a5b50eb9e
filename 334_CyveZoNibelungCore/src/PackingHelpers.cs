/*
 * Concatenates byte buffers, in argument or list order, into a newly allocated array. The two- and
 * three-buffer overloads treat a null buffer as absent and return the other buffer itself rather
 * than a copy. They throw only when every buffer is null, and the three-buffer form hands off to
 * the two-buffer form when any one is null. The byte-prefix overload treats a null buffer as
 * empty, and the list extension copies each entry in turn.
 */
using System.Linq;

namespace CyveZo.Nibelung.Core
{
    internal static class PackingHelpers
    {
        /// <summary>
        /// Combines the first and second buffers. 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte[] Combine(byte[] first, byte[] second)
        {
            // When first is null, the caller gets back the same second array it passed in, not a
            // copy.
            if (first == null)
            {
                if (second == null)
                {
                    throw new System.ArgumentNullException("first","first and second cannot both be null");
                }
                return second;
            }

            if (second == null)
            {
                return first;
            }

            // For example, lengths 3 and 2 give a 5-byte array with second starting at index 3.
            var combined = new byte[first.Length + second.Length];
            System.Array.Copy(first, 0, combined, 0, first.Length);
            System.Array.Copy(second, 0, combined, first.Length, second.Length);
            return combined;
        }
        
        /// <summary>
        /// Combines the first byte to the beginning of the bytes in the second buffer. 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte[] Combine(byte first, byte[] second)
        {
            // A null second yields a one-byte array holding only first.
            if (second == null)
            {
                second = System.Array.Empty<byte>();
            }

            var combined = new byte[1 + second.Length];
            combined[0] = first;
            System.Array.Copy(second, 0, combined, 1, second.Length);
            return combined;
        }
        
        /// <summary>
        /// Combines the first, second and third buffers. 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte[] Combine(byte[] first, byte[] second, byte[] third)
        {
            // Any null argument reduces the call to the two-buffer overload, which then returns
            // the one remaining buffer when two are null.
            if (first == null)
            {
                if (second == null && third == null)
                {
                    throw new System.ArgumentNullException("first","first, second and third cannot all be null");
                }
                return Combine(second, third);
            }

            if (second == null)
            {
                return Combine(first, third);
            }

            if(third == null)
            {
                return Combine(first, second);
            }

            var combined = new byte[first.Length + second.Length + third.Length];
            System.Array.Copy(first, 0, combined, 0, first.Length);
            System.Array.Copy(second, 0, combined, first.Length, second.Length);
            System.Array.Copy(third, 0, combined, first.Length + second.Length, third.Length);
            return combined;
        }

        /// <summary>
        /// Combines the provided list of buffers. 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte[] Combine(this System.Collections.Generic.IList<byte[]> buffers)
        {
            // The total length is summed up front so the result is allocated once; an empty list
            // gives an empty array, and a null entry throws here.
            var combined = new byte[buffers.Sum(b => b.Length)];
            int offset = 0;
            foreach (var buffer in buffers)
            {
                System.Buffer.BlockCopy(buffer, 0, combined, offset, buffer.Length);
                // The offset advances by each buffer's length, so with lengths 2 and 4 the second
                // copy starts at index 2.
                offset += buffer.Length;
            }

            return combined;
        }
    }
}
