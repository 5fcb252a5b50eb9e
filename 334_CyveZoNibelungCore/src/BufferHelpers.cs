/*
 * Zero-pads byte arrays to a minimum length, copying into a new array only when padding is needed.
 * When the input is already long enough, the same instance is returned, so callers must not assume
 * they own a fresh copy.
 */
using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core
{
    internal static class BufferHelpers
    {
        private const int DefaultBufferSize = 64;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] PadBuffer(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Any array shorter than 64 bytes comes back as a new 64-byte array; longer ones are
            // returned as they are.
            return PadBuffer(data, data.Length, DefaultBufferSize);
        }

        public static byte[] PadBuffer(byte[] data, int size)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length < size)
            {
                var paddedData = new byte[size];
                Array.Copy(data, paddedData, data.Length);
                return paddedData;
            }

            return data;
        }

        /// <summary>
        /// Only the first dataLength bytes are copied. For example, 10 bytes of data with
        /// dataLength 6 and paddedSize 16 give 16 bytes, with bytes 6 to 15 zero. If dataLength
        /// reaches paddedSize, the whole original array is returned, including bytes past
        /// dataLength.
        /// </summary>
        public static byte[] PadBuffer(byte[] data, int dataLength, int paddedSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (dataLength > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(dataLength));
            }

            if (dataLength >= paddedSize)
            {
                return data;
            }

            var paddedData = new byte[paddedSize];
            Array.Copy(data, paddedData, dataLength);
            return paddedData;
        }

        public static byte[] PadBufferToChunkSize(byte[] data, int chunkSize, int paddedSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The remainder comes from data.Length, and the padding is added to data.Length.
            // Example: chunkSize 16, data.Length 20 gives remainder 4, so 12 zero bytes are
            // appended to data.
            var remainer = data.Length % chunkSize;

            // An exact multiple, including an empty array, is returned unchanged; a chunkSize of 0
            // makes the modulo above throw DivideByZeroException.
            if (remainer == 0)
            {
                return data;
            }

            var paddedData = new byte[data.Length + (chunkSize - remainer)];
            Array.Copy(data, 0, paddedData, 0, data.Length);
            return paddedData;
        }
    } 
}
