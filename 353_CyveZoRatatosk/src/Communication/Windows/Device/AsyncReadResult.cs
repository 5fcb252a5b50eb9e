using JetBrains.Annotations;

using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// Represents a result of an async read from an <see cref="IDevice"/> instance.
    /// </summary>
    /// <remarks>Example: A legacy Legacy implemenation of an async read will save a potential
    /// situation when two reads from a device return different data because of the time it takes to run
    /// the read operation.</remarks>
    internal class AsyncReadResult {
        #region Props

        /// <summary>
        /// The resulting data.
        /// </summary>
        [NotNull]
        public byte[] Buffer { get; }

        /// <summary>
        /// The length of the actual resuling buffer.
        /// </summary>
        /// <remarks>Because all reads are treated as async, the IDevice.ReadAsync will create
        /// a read buffer that has the exact size as bytesToRead and then try to read all of it.
        /// However if the read timeout expires before all bytes are read, the buffer will be resized
        /// to the exact numer of read bytes.</remarks>
        public int Length => Buffer.Length;

        #endregion

        #region Construction

        /// <summary>
        /// Wraps the given array without copying, so Length is that array's length and the caller
        /// should not reuse the array afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AsyncReadResult([NotNull] byte[] buffer) {
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        /// <summary>
        /// If <paramref name="actualSize"/> equals the length of <paramref name="buffer"/>, this buffer will
        /// be used; otherwise a resizing will be done if <paramref name="actualSize"/> is less than length of <paramref name="buffer"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException"><paramref name="actualSize"/> is greater than length of <paramref name="buffer"/>.</exception>
        public AsyncReadResult([NotNull] byte[] buffer, int actualSize) {
            if (buffer == null) {
                throw new ArgumentNullException(nameof(buffer));
            }

            // A negative size is rejected before it is compared with the buffer length.
            if (actualSize < 0) {
                throw new ArgumentOutOfRangeException(nameof(actualSize));
            }

            // An exact fit keeps the caller's array as is; only a shorter result gets a new array.
            if (actualSize == buffer.Length) {
                Buffer = buffer;
            } else if (actualSize > buffer.Length) {
                throw new InvalidOperationException($"Async result bigger than expected. Expected {buffer.Length}, but actual length is {actualSize}");
            } else {
                // Example: a 64-byte buffer with actualSize 10 yields a new 10-byte Buffer holding
                // the first 10 bytes.
                var clone = new byte[actualSize];
                Array.Copy(buffer, 0, clone, 0, actualSize);
                Buffer = clone;
            }
        }

        #endregion
    }
}
