/*
 * Builds zero-padded copies of byte arrays so payloads reach a fixed length or a whole multiple of
 * a chunk size. Each method hands back the input array itself when no padding is needed and
 * allocates a new array only when it grows, so callers must not assume the result is a fresh copy.
 */
using JetBrains.Annotations;
using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    internal static class BufferHelpers
    {
        #region Fields

        private const int DefaultBufferSize = 64;

        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
        [PublicAPI]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("data:null=>halt")]
        public static byte[] PadBuffer([NotNull] byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Uses the array's own length as the data length, so a 10-byte array becomes 64 bytes
            // with 54 trailing zeros, while one of 64 or more bytes comes back unchanged.
            return PadBuffer(data, data.Length, DefaultBufferSize);
        }

        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
        [PublicAPI]
        [ContractAnnotation("data:null=>halt")]
        public static byte[] PadBuffer([NotNull] byte[] data, int size)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length < size)
            {
                var newData = new byte[size];
                Array.Copy(data, newData, data.Length);
                return newData;
            }

            return data;
        }

        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="dataLength"/> is greater than the length of data byte[]</exception>
        [PublicAPI]
        [ContractAnnotation("data:null=>halt")]
        public static byte[] PadBuffer([NotNull] byte[] data, int dataLength, int paddedSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (dataLength > data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(dataLength));
            }

            // Returns the whole input array here, even when dataLength is shorter than
            // data.Length, so bytes past dataLength are kept rather than trimmed.
            if (dataLength >= paddedSize)
            {
                return data;
            }

            var paddedData = new byte[paddedSize];
            Array.Copy(data, paddedData, dataLength);
            return paddedData;
        }

        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <see langword="null"/>.</exception>
        [PublicAPI]
        [ContractAnnotation("data:null=>halt")]
        public static byte[] PadBufferToChunkSize([NotNull] byte[] data, int chunkSize, int paddedSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The remainder of the length over chunkSize sets the padding: 70 bytes with chunkSize
            // 64 leave 6, so 58 zero bytes are added for a 128-byte result. An empty array has
            // remainder 0 and comes back as is, and a chunkSize of zero throws
            // DivideByZeroException.
            var chunksLeft = data.Length % chunkSize;
            if (chunksLeft == 0)
            {
                return data;
            }

            var newdata = new byte[data.Length + (chunkSize - chunksLeft)];
            Array.Copy(data, 0, newdata, 0, data.Length);
            return newdata;
        }

        #endregion
    }
}
