using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using JetBrains.Annotations;

namespace CyveZo.Ratatosk
{
    public static class BitManipulations
    {
        /// <summary>
        /// Mirrors the bit order, e.g. 0x01 becomes 0x80 and 0x06 becomes 0x60.
        /// </summary>
        public static byte Reverse(this byte data)
        {
            byte result = 0;
            for (var i = 0; i < sizeof(byte) * 8; i++)
            {
                result <<= 1;
                if ((data & 1) != 0)
                {
                    result |= 1;
                }
                data >>= 1;
            }
            return result;
        }

        public static short Reverse(this short data)
        {
            short result = 0;
            for (var i = 0; i < sizeof(short) * 8; i++)
            {
                result <<= 1;
                if ((data & 1) != 0)
                {
                    result |= 1;
                }
                // The arithmetic shift copies the sign bit in from the top, but the loop runs once
                // per bit, so only the original bits reach the result.
                data >>= 1;
            }
            return result;
        }

        public static int Reverse(this int data)
        {
            var result = 0;
            for (var i = 0; i < sizeof(int) * 8; i++)
            {
                result <<= 1;
                if ((data & 1) != 0)
                {
                    result |= 1;
                }
                data >>= 1;
            }
            return result;
        }

        /// <summary>
        /// Converts the short to a Dsp compatible short.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A dsp compatible short</returns>
        public static short ToDspInt16(this short data)
        {
            return data.ReverseB();
        }

        /// <summary>
        /// Swaps the high and low byte of a short
        /// </summary>
        /// <param name="data">The number to swap</param>
        /// <returns>Same as <see cref="ReverseB(short)"/></returns>
        public static short SwapHighLow(this short data)
        {
            return data.ReverseB();
        }

        /// <summary>
        /// Swaps the high and low byte of a ushort
        /// </summary>
        /// <param name="data">The number to swap</param>
        /// <returns>Same as <see cref="ReverseB(ushort)"/></returns>
        [CLSCompliant(false)]
        public static ushort SwapHighLow(this ushort data)
        {
            return data.ReverseB();
        }

        /// <summary>
        /// Swaps the high and low byte of a short
        /// </summary>
        /// <param name="data">The number to swap</param>
        /// <returns>The swapped number</returns>
        public static short ReverseB(this short data)
        {
            // The mask after the shift keeps sign extension out of the low byte, e.g. 0x1234
            // becomes 0x3412.
            return (short)(((data & 0xFF) << 8) | ((data >> 8) & 0xFF));
        }

        [CLSCompliant(false)]
        public static ushort Reverse(this ushort data)
        {
            ushort result = 0;
            for (var i = 0; i < sizeof(ushort) * 8; i++)
            {
                result <<= 1;
                if ((data & 1) != 0)
                {
                    result |= 1;
                }
                data >>= 1;
            }
            return result;
        }

        /// <summary>
        /// Converts the ushort to a Dsp compatible ushort.
        /// </summary>
        /// <param name="data">The inputted ushort</param>
        [CLSCompliant(false)]
        public static ushort ToDspUInt16(this ushort data)
        {
            return data.ReverseB();
        }

        /// <summary>
        /// Swaps the high and low byte of a word
        /// </summary>
        /// <param name="data">The number to swap</param>
        /// <returns>The swapped number</returns>
        [CLSCompliant(false)]
        public static ushort ReverseB(this ushort data)
        {
            return (ushort)(((data & 0xFF) << 8) | ((data >> 8) & 0xFF));
        }

        [CLSCompliant(false)]
        public static uint Reverse(this uint data)
        {
            uint result = 0;
            for (var i = 0; i < sizeof(uint) * 8; i++)
            {
                result <<= 1;
                if ((data & 1) != 0)
                {
                    result |= 1;
                }

                data >>= 1;
            }
            return result;
        }

        /// <summary>
        /// Converts a unsigned integer to a DSP compatible unsigned integer.
        /// </summary>
        /// <param name="data">The data.</param>
        [CLSCompliant(false)]
        public static uint ToDspUInt32(this uint data)
        {
            // Swaps the bytes within each half and then the halves too, so the whole byte order is
            // reversed: 0x11223344 becomes 0x44332211.
            ushort lsb = ((ushort)(data & 0xFFFF)).ToDspUInt16();
            ushort msb = ((ushort)((data >> 16) & 0xFFFF)).ToDspUInt16();

            return ((uint)lsb << 16) | msb;
        }

        /// <summary>
        /// Converts a uint to a DSP compatible uint.
        /// </summary>
        public static int ToDspUInt32(this int data)
        {
            short lsb = ((short)(data & 0xFFFF)).ToDspInt16();
            short msb = ((short)((data >> 16) & 0xFFFF)).ToDspInt16();

            // The ushort casts keep the sign extension of the short halves from filling the upper
            // bits.
            return ((ushort)lsb << 16) | (ushort)msb;
        }

        /// <summary>
        /// Converts a DSP compatible uint to an unsigned integer.
        /// </summary>
        public static int FromDspUInt32(this int data)
        {
            // Performs the same transform as ToDspUInt32, which undoes itself, so applying it
            // twice gives back the input.
            short lsb = ((short)(data & 0xFFFF)).ToDspInt16();
            short msb = ((short)((data >> 16) & 0xFFFF)).ToDspInt16();

            return ((ushort)lsb << 16) | (ushort)msb;
        }

        public static long ConcatInt32([NotNull] this int data, int other, int wordSize)
        {
            if (wordSize < 1 || wordSize > 4)
                throw new ArgumentOutOfRangeException(nameof(wordSize), "wordSize should be within [1, 4]");

            // Takes the low wordSize bytes of other first, then of data, and reads them as one
            // little-endian number. With wordSize 2, other 0x1234 and data 0x5678 give 0x56781234.
            var concatBytes = BitConverter.GetBytes(other).Take(wordSize).Concat(BitConverter.GetBytes(data).Take(wordSize)).ToArray();

            // GetNumber sign-extends from the top byte of data's part.
            return Convert.ToInt64(concatBytes.GetNumber(wordSize * 2));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SecurityCritical]
        internal static unsafe int OptimizedGetNumber_WordSize3(byte[] buffer, int index)
        {
            // Builds a 24-bit unsigned value with no sign extension, unlike GetNumber's case 3.
            fixed (byte* currentPtr = &buffer[index])
                return *currentPtr | (*(currentPtr + 1) << 8) | (*(currentPtr + 2) << 16);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SecurityCritical]
        internal static unsafe long OptimizedConcatInt32_WordSize3(int data, int other)
        {
            var concatedPtrSet = new byte[8];
            fixed (byte* currentPtr = &concatedPtrSet[0])
                *(int*)currentPtr = other;
            fixed (byte* currentPtr = &concatedPtrSet[4])
                *(int*)currentPtr = data;

            // Reads bytes 0 to 2 of other and 0 to 2 of data, as a 48-bit value. The top byte
            // (currentPtr + 6) is data's fourth byte and is not masked.
            fixed (byte* currentPtr = &concatedPtrSet[0])
                return ((uint)*currentPtr | (*(currentPtr + 1) << 8)) | ((long)(*(currentPtr + 2) | (*(currentPtr + 4) << 8) | (*(currentPtr + 5) << 16) | (*(currentPtr + 6) << 24)) << 16);
        }
    }
}
