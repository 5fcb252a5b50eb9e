using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace CyveZo.Ratatosk
{
    public static class BufferExtensions
    {
        [CLSCompliant(false)]
        public static ushort Swap(this ushort value)
        {
            // The value is widened to int before the shift, and the cast drops the high bits, e.g.
            // 0x1234 becomes 0x3412.
            return (ushort)(((value >> 8) & 0xFF) | (value << 8));
        }

        public static void SetBytes(this byte[] buffer, int offset, params byte[] bytes)
        {
            SetBytes(buffer, offset, bytes, 0);
        }

        public static void SetBytes(this byte[] buffer, int offset, byte[] bytes, int bytesOffset)
        {
            SetBytes(buffer, offset, bytes, bytesOffset, bytes.Length);
        }

        public static void SetBytes(this byte[] buffer, int offset, byte[] bytes, int bytesOffset, int length)
        {
            // The caller owns the bounds; BlockCopy throws ArgumentException if either range does
            // not fit.
            Buffer.BlockCopy(bytes, bytesOffset, buffer, offset, length);
        }

        public static void Set16(this byte[] buffer, int offset, short value)
        {
            // Offset plus width must fit in the buffer; values are written in host byte order,
            // which is little-endian on x86.
            if (buffer.Length < offset + 2)
                throw new ArgumentOutOfRangeException(nameof(offset));

            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 2);
        }

        [CLSCompliant(false)]
        public static void Set16(this byte[] buffer, int offset, ushort value)
        {
            if (buffer.Length < offset + 2)
                throw new ArgumentOutOfRangeException(nameof(offset));

            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 2);
        }

        public static void Set32(this byte[] buffer, int offset, int value)
        {
            if (buffer.Length < offset + 4)
                throw new ArgumentOutOfRangeException(nameof(offset));

            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 4);
        }

        public static short Get16(this IEnumerable<byte> buffer, int offset)
        {
            // Copies the whole sequence on every call, so GetInt16Array costs quadratic time.
            var list = buffer.ToList();

            if (list.Count < offset + 2)
                throw new ArgumentOutOfRangeException(nameof(offset));

            return BitConverter.ToInt16(list.Skip(offset).Take(2).ToArray(), 0);
        }

        /// <summary>
        /// Get the 16 bit integer from the given byte array at the specified index. Takes into consideration that the source is
        /// big endian, and converts it to little endian.
        /// </summary>
        public static short Get16B(this byte[] buffer, int offset)
        {
            if (buffer.Length < offset + 2)
                throw new ArgumentOutOfRangeException(nameof(offset));

            // According to http://en.wikipedia.org/wiki/Endianness#Little_endian
            // and http://en.wikipedia.org/wiki/Endianness#Big_endian:
            //
            // Little Endian is the byte order of x86.
            // Big Endian is sometimes called "Network order"

            return (short)(((short)buffer[offset] << 8) | buffer[offset + 1]);
        }

        public static int Get32(this byte[] buffer, int offset)
        {
            if (buffer.Length < offset + 4)
                throw new ArgumentOutOfRangeException(nameof(offset));

            return BitConverter.ToInt32(buffer, offset);
        }

        public static long Get64(this byte[] buffer, int offset)
        {
            if (buffer.Length < offset + 8)
                throw new ArgumentOutOfRangeException(nameof(offset));

            return BitConverter.ToInt64(buffer, offset);
        }

        [CLSCompliant(false)]
        public static uint GetU32(this byte[] buffer, int offset)
        {
            if (buffer.Length < offset + 4)
                throw new ArgumentOutOfRangeException(nameof(offset));

            return BitConverter.ToUInt32(buffer, offset);
        }

        public static bool IsEqual(this byte[] buffer, [NotNull]byte[] otherBuffer)
        {
            return buffer.IsEqual(0, otherBuffer);
        }

        public static bool IsEqual(this byte[] buffer, int offset, [NotNull]byte[] otherBuffer)
        {
            if (otherBuffer == null)
            {
                throw new ArgumentNullException(nameof(otherBuffer));
            }
            if (buffer.Length - offset < otherBuffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "buffer.Length - offset < otherBuffer.Length");
            }

            // Compares only otherBuffer.Length bytes from offset; extra bytes in buffer are
            // ignored.
            return !otherBuffer.Where((t, i) => buffer[offset + i] != t).Any();
        }

        /// <summary>
        /// Converts the buffer into an short[], where every array value is a short.
        /// The buffer must have a size that is a multiplum of 2.
        /// </summary>
        /// <returns>An short[] that has the same values as the buffer</returns>
        [CanBeNull]
        public static short[] GetInt16Array([CanBeNull]this byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }
            // An odd length throws; an empty buffer gives an empty array.
            if (buffer.Length % 2 == 1)
            {
                throw new ArgumentException("Buffer must have even size");
            }
            var result = new short[buffer.Length / 2];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = buffer.Get16(2 * i);
            }
            return result;
        }

        /// <summary>
        /// Converts the buffer into an int[], where every array value is a int.
        /// The buffer must have a size that is a multiplum of 4.
        /// </summary>
        /// <returns>An int[] that has the same values as the buffer</returns>
        [CanBeNull]
        public static int[] GetInt32Array([CanBeNull]this byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }
            if (buffer.Length % 4 != 0)
            {
                throw new ArgumentException("Buffer size must be a multiplum of 4");
            }
            var intSize = buffer.Length / 4;
            var result = new int[intSize];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = buffer.Get32(4 * i);
            }
            return result;
        }

        /// <summary>
        /// Converts the buffer into an long[], where every array value is a long.
        /// The buffer must have a size that is a multiplum of 8.
        /// </summary>
        /// <returns>An long[] that has the same values as the buffer</returns>
        [CanBeNull]
        public static long[] GetInt64Array([CanBeNull]this byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }
            if (buffer.Length % 8 != 0)
            {
                throw new ArgumentException("Buffer size must be a multiplum of 8");
            }
            var longBufferSize = buffer.Length / 8;
            var result = new long[longBufferSize];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = buffer.Get64(8 * i);
            }
            return result;
        }

        [NotNull]
        public static Array GetArrayFromUnpaddedBytes([NotNull] this byte[] buffer, int wordSize)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            Array result;
            switch (wordSize)
            {
                case 1:
                    // Trailing bytes that do not fill a whole word are dropped, e.g. 7 bytes with
                    // word size 3 give two ints.
                    result = new byte[buffer.Length / wordSize];
                    break;
                case 2:
                    result = new short[buffer.Length / wordSize];
                    break;
                case 3:
                case 4:
                    result = new int[buffer.Length / wordSize];
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    result = new long[buffer.Length / wordSize];
                    break;
                default:
                    throw new ArgumentOutOfRangeException("wordSize", "Word size must be between 1 and 8 (both inclusive).");
            }

            for (var i = 0; i < result.Length; i++)
            {
                result.SetValue(buffer.GetNumber(i * wordSize, wordSize), i);
            }


            return result;
        }
        /// <summary>
        /// Converts the buffer into a storable number depending on the wordSize
        /// </summary>
        /// <param name="buffer">The buffer to convert</param>
        /// <param name="wordSize">The wordSize from 1-8, everything outside this range will throw an error</param>
        /// <returns>A storable number</returns>
        public static object GetNumber([NotNull] this byte[] buffer, int wordSize)
        {
            return buffer.GetNumber(0, wordSize);
        }
        /// <summary>
        /// Converts the buffer into a storable number depending on the wordSize
        /// </summary>
        /// <param name="buffer">The buffer to convert</param>
        /// <param name="offset">The position in the buffer where the number starts</param>
        /// <param name="wordSize">The wordSize from 1-8, everything outside this range will throw an error</param>
        /// <returns>A storable number</returns>
        public static object GetNumber([NotNull] this byte[] buffer, int offset, int wordSize)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // A negative offset is not rejected here; indexing throws instead.
            if (offset + wordSize > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "offset + wordSize <= buffer.Length");
            }

            switch (wordSize)
            {
                case 1:
                    return buffer[offset];
                case 2:
                    return BitConverter.ToInt16(buffer, offset);
                case 3:
                    // Puts a zero byte below the three bytes and shifts right 8, so the top bit
                    // sign-extends: FF FF FF gives -1.
                    return BitConverter.ToInt32(new byte[1].Concat(buffer.Skip(offset).Take(wordSize)).ToArray(), 0) >> 8;
                case 4:
                    return BitConverter.ToInt32(buffer, offset);
                case 5:
                case 6:
                case 7:
                    var shiftNumber = 8 - wordSize;
                    // Same padding method for 5 to 7 bytes; 8 - wordSize zero bytes are shifted
                    // out arithmetically.
                    return BitConverter.ToInt64(new byte[shiftNumber].Concat(buffer.Skip(offset).Take(wordSize)).ToArray(), 0) >> (8 * shiftNumber);
                case 8:
                    return BitConverter.ToInt64(buffer, offset);
                default:
                    throw new ArgumentOutOfRangeException("wordSize", "Word size must be between 1 and 8 (both inclusive).");
            }
        }
    }
}
