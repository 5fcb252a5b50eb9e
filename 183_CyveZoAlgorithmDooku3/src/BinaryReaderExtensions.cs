/*
 * Reads a given count of consecutive little-endian 16-bit, 32-bit or signed 8-bit values from a
 * BinaryReader into an array. A count of zero gives an empty array, and a stream that ends early
 * throws EndOfStreamException.
 */
using System.Collections.Generic;
using System.IO;

namespace CyveZo.Algorithm.Dooku3
{
    public static class BinaryReaderExtensions
    {
        public static short[] ReadShorts(this BinaryReader sr, int size)
        {
            var result = new List<short>();
            for (var i = 0; i < size; i++)
            {
                result.Add(sr.ReadInt16());
            }

            return result.ToArray();
        }
        public static int[] ReadIntegers(this BinaryReader sr, int size)
        {
            var result = new List<int>();
            for (var i = 0; i < size; i++)
            {
                result.Add(sr.ReadInt32());
            }

            return result.ToArray();
        }

        /// <summary>
        /// The result is an sbyte array typed as IEnumerable, so callers convert it with LINQ.
        /// </summary>
        public static IEnumerable<sbyte> ReadSBytes(this BinaryReader sr, int size)
        {
            var result = new List<sbyte>();
            for (var i = 0; i < size; i++)
            {
                result.Add(sr.ReadSByte());
            }

            return result.ToArray();
        }
    }
}
