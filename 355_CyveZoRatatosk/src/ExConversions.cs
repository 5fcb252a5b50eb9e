using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Adopted from MIC2TrimReader.
    /// </summary>
    public static class ExConversions
    {
        /// <summary>
        /// Swap the upper and lower 16 bits of a number.
        /// </summary>
        /// <param name="number">The number to swap.</param>
        /// <returns>The swapped number.</returns>
        public static int SwapUpperAndLower16Bits(this int number)
        {
            var lowerhalf = number & 0xFFFF;
            var upperhalf = (number >> 16) & 0xFFFF;

            // The mask is a long, so the expression is computed in 64 bits and cast back; e.g.
            // 0x12345678 becomes 0x56781234.
            return (int)((lowerhalf << 16) & 0xFFFF0000L) | (upperhalf & 0xFFFF);
        }

        /// <summary>
        /// Swap the upper and lower bits.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns>The swapped number.</returns>
        [CLSCompliant(false)]
        public static uint SwapUpperAndLower16Bits(this uint number)
        {
            var lowerhalf = number & 0xFFFF;
            var upperhalf = (number >> 16) & 0xFFFF;
            
            // Same swap on an unsigned value; e.g. 0xAABBCCDD becomes 0xCCDDAABB.
            return (lowerhalf << 16) & 0xFFFF0000u | (upperhalf & 0xFFFF);
        }

        /// <summary>
        /// Split a 32 bit integer into two 16 bit integers.
        /// </summary>
        /// <param name="number">The number to split.</param>
        /// <returns>Two 16 bit integers.</returns>
        public static Int16[] ToInt16Array(this int number)
        {
            // The Int16 casts below keep only the low 16 bits of each half; the lower word comes
            // first in the result.
            int lowerhalf = number;
            int upperhalf = number >> 16;
            Int16[] rslt = { (Int16)lowerhalf, (Int16)upperhalf };
            return rslt;
        }

        /// <summary>
        /// Convert a int16 array to a 32 bit array
        /// </summary>
        /// <param name="numbers">the ,numbers</param>
        /// <returns>the 32 bit array</returns>
        public static Int16[] ToInt16Array(this int[] numbers)
        {
            // Each int yields two shorts, low word first, so the result is twice as long.
            return numbers.SelectMany(number =>
            {
                return number.ToInt16Array();
            }).ToArray();
        }

        /// <summary>
        /// Converts two 16 bit integers with an index to a 32 bit integer.
        /// </summary>
        /// <param name="value">Containing the two 16 bit integers somewhere in the array.</param>
        /// <param name="startIndex">The start index where we begin.</param>
        /// <returns>The 32 bit number.</returns>
        public static int ToInt32(this Int16[] value, int startIndex)
        {
            // The last index has no following word to form the upper half.
            if (startIndex == value.Length - 1)
            {
                throw new ArgumentException("startIndex equals (value.Length - 1)");
            }

            if (startIndex < 0 || startIndex > value.Length-1)
            {
                throw new ArgumentOutOfRangeException("startIndex", "startIndex is less than zero or greater than (value.Length - 1)");

            }

            var upperhalf = value[startIndex + 1];
            var lowerhalf = value[startIndex];
            // The lower word is widened as UInt16 so its sign does not spill into the upper half;
            // e.g. {-1, 1} gives 0x0001FFFF.
            return upperhalf << 16 | (UInt16)lowerhalf;
        }

        /// <summary>
        /// Converts two 16 bit integers to a 32 bit integer.
        /// </summary>
        /// <param name="value">Containing the two 16 bit integers somewhere in the array.</param>
        /// <returns>The 32 bit number.</returns>
        public static int ToInt32(this Int16[] value)
        {
            return ToInt32(value, 0);
        }

        /// <summary>
        /// Converts 16 bit words to a number of 32 bit words
        /// The number of 16 bit words must be a multiple of 2
        /// the number of 32 bit words will be the number of 16 bit words \div 2
        /// </summary>
        /// <param name="value">Containing 16 bit words to be converted to 32 bit words</param>
        /// <returns>A array containing the resulting 32 bit words</returns>
        public static Int32[] ToInt32Array(this Int16[] value)
        {
            if (value.Length % 2 != 0)
            {
                throw new ArgumentException("Value size must be a multiple of 2");
            }

            // Pairs are read at even indexes, low word first, the reverse of ToInt16Array(int[]).
            return Enumerable.Range(0, value.Length / 2)
                .Select(index => value.ToInt32(index * 2)).ToArray();
        }

        /// <summary>
        /// Swaps pairs of bytes.
        /// </summary>
        /// <param name="data">The data to swap.</param>
        /// <returns>Iterator for the result.</returns>
        public static IEnumerable<byte> SwapBytes(this List<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Checked only when enumeration starts, because this is an iterator method; both null
            // and odd-length inputs throw only on the first MoveNext.
            if (data.Count % 2 == 1)
            {
                throw new ArgumentException("Must contain an even number of bytes.");
            }

            for (var i = 0; i < data.Count / 2; i++)
            {
                // Emits each pair reversed, e.g. 01 02 03 04 becomes 02 01 04 03.
                yield return data[(2*i) + 1];
                yield return data[2*i];
            }

            yield break;
        }

        /// <summary>
        /// Converts the first two bytes of a byte array to a uint.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <returns>the converted uint</returns>
        [CLSCompliant(false)]
        public static uint ByteArray2Uint(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            
            if (data.Length < 2)
            {
                throw new ArgumentException("Must contain at least two bytes", "data");
            }

            // Little-endian: data[0] is the low byte, e.g. {0x34, 0x12} gives 0x1234; bytes after
            // the second are ignored.
            return (uint)(data[0] | data[1] << 8);
        }

        /// <summary>
        /// Converts the first two bytes of a byte array to a 16 bit unsigned.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <returns>the converted 16 bit unsigned</returns>
        [CLSCompliant(false)]
        public static ushort ByteArray2Ushort(this byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (data.Length < 2)
            {
                throw new ArgumentException("Must contain at least two bytes", "data");
            }

            return (ushort)(data[0] | data[1] << 8);
        }
    }
}
