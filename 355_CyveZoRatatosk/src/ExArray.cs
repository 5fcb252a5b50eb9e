/*
 * Extension helpers for arrays and byte buffers: packing struct arrays into bytes and back with
 * caller-supplied converters, copying subranges, reading and writing 16- and 32-bit integers at
 * byte offsets, extracting one element as a given number of bytes, swapping two items and
 * formatting an array as text. Integer reads and writes go through BitConverter, so bytes follow
 * the machine's byte order. The range helpers check bounds first and name offset in the
 * ArgumentOutOfRangeException for both the overrun and the negative case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CyveZo.Ratatosk
{
    public static class ExArray
    {
        /// <summary>
        /// Packs each element into a fixed-size slot: element i is copied to byte offset i times
        /// the marshalled size of the first element. Example: three ints give a 12-byte result with
        /// element 2 starting at offset 8.
        /// </summary>
        public static byte[] Convert<T>(T[] array, Converter<T, byte[]> converter)
            where T : struct
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            // Get size of converted byte array - we ASSUME every array element is converted to the same number of bytes
            int arrayMemberSize = Marshal.SizeOf<T>(array[0]);

            byte[] bytes = new byte[array.Length * arrayMemberSize];

            int byteArrayIndex = 0;

            foreach (T variable in array)
            {
                converter(variable).CopyTo(bytes, byteArrayIndex);
                byteArrayIndex += arrayMemberSize;
            }

            return bytes;
        }

        /// <summary>
        /// Splits the bytes into slots of Marshal.SizeOf(T) and converts each; integer division
        /// drops a trailing partial slot. Example: 10 bytes read as int give 2 values and the last
        /// 2 bytes are ignored.
        /// </summary>
        public static T[] Convert<T>(this byte[] array, Converter<byte[], T> converter) where T : struct
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (converter == null)
            {
                throw new ArgumentNullException(nameof(converter));
            }

            int arrayMemberSize = Marshal.SizeOf(typeof(T));

            T[] result = new T[array.Length / arrayMemberSize];

            int arrayMemberIndex = 0;
            // One buffer is reused for every slot, so the converter receives the same array each
            // time with new contents and must not keep a reference to it.
            byte[] arrayMemberBytes = new byte[arrayMemberSize];

            for (int i = 0; i < result.Length; i++)
            {
                for (int j = 0; j < arrayMemberSize; j++)
                {
                    arrayMemberBytes[j] = array[arrayMemberIndex + j];
                }

                result[i] = converter(arrayMemberBytes);

                arrayMemberIndex += arrayMemberSize;
            }

            return result;
        }

        /// <summary>
        /// Gets a range of items in an array.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="source">The source</param>
        /// <param name="offset">Range offset</param>
        public static T[] GetRange<T>(this T[] source, int offset)
        {
            // Takes everything from offset to the end; source.Length - offset supplies the length.
            return GetRange(source, offset, source.Length - offset);
        }

        /// <summary>
        /// Gets a range of items in an array.
        /// </summary>
        /// <typeparam name="T">TYpe</typeparam>
        /// <param name="source">The source</param>
        /// <param name="offset">Range offset</param>
        /// <param name="length">Range length</param>
        public static T[] GetRange<T>(this T[] source, int offset, int length)
        {
            if (offset + length > source.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + length <= source.Length");
            if (offset < 0 || length < 0) throw new ArgumentOutOfRangeException(nameof(offset), "arguments must be non-negative integers");
            // Example: offset 2 and length 3 on a six-item array copy items 2, 3 and 4; a length
            // of zero returns an empty array.
            var rslt = new T[length];
            for (int i = 0; i < length; i++)
            {
                rslt[i] = source[offset];
                offset++;
            }
            return rslt;
        }

        /// <summary>
        /// The boxed value is unboxed to the type that matches wordSize, so the element type must
        /// be byte for 1, short for 2, int for 3 and 4, and long for 5 to 8; any other boxed type
        /// throws InvalidCastException.
        /// </summary>
        public static byte[] GetValueInBytes(this Array source, int index, int wordSize)
        {
            if (index > source.Length || index < 0) throw new ArgumentOutOfRangeException(nameof(index), "index [" + index.ToString() + "] is invalid");
            var value = source.GetValue(index);
            // Wider words keep the first wordSize bytes from BitConverter; on a little-endian
            // machine these are the low-order bytes, so int 0x00123456 with wordSize 3 gives 56,
            // 34, 12.
            return wordSize switch
            {
                1 => new byte[] 
                { 
                    (byte)value 
                },
                2 => BitConverter.GetBytes((short)value),
                3 => BitConverter.GetBytes((int)value).Take(wordSize).ToArray(),
                4 => BitConverter.GetBytes((int)value).Take(wordSize).ToArray(),
                5 => BitConverter.GetBytes((long)value).Take(wordSize).ToArray(),
                6 => BitConverter.GetBytes((long)value).Take(wordSize).ToArray(),
                7 => BitConverter.GetBytes((long)value).Take(wordSize).ToArray(),
                8 => BitConverter.GetBytes((long)value).Take(wordSize).ToArray(),
                _ => throw new ArgumentOutOfRangeException(nameof(wordSize), "Word size must be between 1 and 8 (both inclusive)."),
            };
        }

        /// <summary>
        /// For byte arrays overload resolution prefers this non-generic version, which copies with
        /// a single Buffer.BlockCopy instead of an element loop.
        /// </summary>
        public static byte[] GetRange(this byte[] source, int offset, int length)
        {
            if (offset + length > source.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + length <= source.Length");
            if (offset < 0 || length < 0) throw new ArgumentOutOfRangeException(nameof(offset), "arguments must be non-negative integers");
            var rslt = new byte[length];
            Buffer.BlockCopy(source, offset, rslt, 0, length);
            return rslt;
        }

        public static void SetInt16(this byte[] array, int offset, short value)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), "offset must be a non-negative integers");
            if (offset + 2 > array.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + 2 <= source.Length");
            // BitConverter lays out the value in machine byte order, the same order GetInt16 reads
            // it back in.
            var bytes = BitConverter.GetBytes(value);
            for (int i = 0; i < bytes.Length; i++)
            {
                array[offset + i] = bytes[i];
            }
        }

        public static short GetInt16(this byte[] array, int offset)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), "offset must be a non-negative integers");
            if (offset + 2 > array.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + 2 <= source.Length");
            return BitConverter.ToInt16(array, offset);
        }

        public static void SetInt32(this byte[] array, int offset, int value)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), "offset must be a non-negative integer");
            if (offset + 4 > array.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + 4 <= source.Length");
            // Writes four bytes in machine byte order, matching GetInt32.
            var bytes = BitConverter.GetBytes(value);
            for (int i = 0; i < bytes.Length; i++)
            {
                array[offset + i] = bytes[i];
            }
        }

        public static int GetInt32(this byte[] array, int offset)
        {
            if (offset < 0) throw new ArgumentOutOfRangeException(nameof(offset), "offset must be a non-negative integer");
            if (offset + 4 > array.Length) throw new ArgumentOutOfRangeException(nameof(offset), "offset + 4 <= source.Length");
            return BitConverter.ToInt32(array, offset);
        }

        public static void Swap<T>(this T[] array, int index1, int index2)
        {
            if (index1 < 0 || index1 > array.Length) throw new ArgumentOutOfRangeException(nameof(index1), "index is wrong");
            if (index2 < 0 || index2 > array.Length) throw new ArgumentOutOfRangeException(nameof(index2), "index is wrong");
            // Equal indices leave the array untouched; otherwise the tuple assignment exchanges
            // the two items without a temporary variable.
            if (index1 != index2)
            {
                (array[index1], array[index2]) = (array[index2], array[index1]);
            }
        }

        /// <summary>
        /// All elements of the array are displayed with ',' and space.
        /// </summary>
        /// <typeparam name="T">Type of items in <paramref name="array"/></typeparam>
        /// <param name="array">The array</param>
        /// <returns>String with items of array</returns>
        public static string ToArrayString<T>(this T[] array)
        {
            // Example: an int array 1, 2, 3 becomes "[1, 2, 3]", each element formatted with its
            // ToString.
            return "[" + string.Join(", ", array) + "]";
        }
    }
}
