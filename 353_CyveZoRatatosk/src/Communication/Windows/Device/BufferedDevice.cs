using CyveZo.Ratatosk.Communication.Windows.Exception;
using JetBrains.Annotations;
using NLog;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// Buffered device wrapper. Reads and writes will be split in chunks and evetual padded as needded.
    /// </summary>
    /// <typeparam name="T"><see cref="IDevice"/></typeparam>
    internal class BufferedDevice<T> : DeviceProxy<T>
        where T : class, IDevice
    {
        #region Fields

        private static readonly ILogger Logger = LogManager.GetLogger("BufferedDataLogger");

        [NotNull]
        private readonly T _baseDevice;

        /// <summary>
        /// How many bytes should be read on each chunk. Set to -1 to disable.
        /// </summary>
        private readonly int _readChunkSize;

        private readonly int _writeChunkSize;
        /// <summary>
        /// _readBuffer holds the last whole chunk taken from the base device, and _readBufferIndex
        /// is the next unread position in it. An index equal to the chunk size means nothing is
        /// left.
        /// </summary>
        private byte[] _readBuffer;
        private int _readBufferIndex;

        #endregion

        #region Props

        /// <summary>
        /// The underlying base device.
        /// </summary>
        [NotNull]
        public T BaseDevice
        {
            // Hides the protected BaseDevice of DeviceProxy with a public one, which returns the
            // same instance passed to the base constructor.
            get { return _baseDevice; }
        }

        /// <summary>
        /// How many bytes should be read on each chunk. Set to -1 to disable.
        /// </summary>
        public int ReadChunkSize
        {
            get { return _readChunkSize; }
        }

        public int WriteChunkSize
        {
            get { return _writeChunkSize; }
        }

        #endregion

        #region Construction

        public BufferedDevice([NotNull]T baseDevice, int readChunkSize, int writeChunkSize)
             : base(baseDevice)
        {
            // -1 turns chunking off; 0 and other negative values are rejected.
            if (readChunkSize < 1 && -1 != readChunkSize) {
                throw new ArgumentOutOfRangeException(nameof(readChunkSize));
            }

            if (writeChunkSize < 1 && writeChunkSize != -1) {
                throw new ArgumentOutOfRangeException(nameof(writeChunkSize));
            }

            _baseDevice = baseDevice;
            _readChunkSize = readChunkSize;
            _writeChunkSize = writeChunkSize;
            // Starts as fully consumed, so the first chunked read always fetches a fresh chunk.
            _readBufferIndex = readChunkSize;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads a number of bytes from the device and blocks until all bytes are read.
        /// </summary>
        /// <param name="bytesToRead">Number of bytes to read and return. Sometimes less is returned, if the device read timeout occurrs.</param>
        /// <returns>The read bytes.</returns>
        [NotNull]
        public override byte[] Read(int bytesToRead)
        {
            // The check runs before the size check, so even a zero-byte read throws on an
            // uninitialized device.
            MustBeInitialized();
            if (bytesToRead < 1)
            {
                if (bytesToRead == 0)
                {
                    return Array.Empty<byte>();
                }
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            // If read chunking is disabled, just make 1 read with the full size.
            if (_readChunkSize == -1)
            {
                return InnerReadChunk(bytesToRead);
            }

            // If read size is less than chunk size, just read that from the device.
            if (bytesToRead <= _readChunkSize)
            {
                // This is served from the buffered chunk if enough bytes remain; otherwise one
                // whole chunk is fetched.
                return ReadDataWithMaxChunkSize(bytesToRead);
            }

            var readBuffer = new byte[bytesToRead];
            var readBufferIndex = 0;
            // Each pass asks for at most one chunk's worth. Example: chunk 64 and request 150 give
            // passes of 64, 64 and 22, and the last pass leaves 42 bytes buffered for the next
            // read.
            while (bytesToRead > 0)
            {
                // Chunking needed: The amount of data to read is larger than chunk size.
                var count = Math.Min(_readChunkSize, bytesToRead);
                var result = ReadDataWithMaxChunkSize(count);
                if (result == null || result.Length == 0)
                {
                    // A null or empty chunk ends the loop, and the caller gets that result, not
                    // the partly filled array.
                    return result;
                }
                Array.Copy(result, 0, readBuffer, readBufferIndex, result.Length);
                readBufferIndex += result.Length;
                // The count goes down by what was actually returned, not by what was asked.
                bytesToRead -= result.Length;
            }

            return readBuffer;
        }

        /// <summary>
        /// Reads a number of bytes from the device and blocks until all bytes are read.
        /// </summary>
        /// <param name="bytesToRead">Number of bytes to read and return. Sometimes less is returned, if the device read timeout occurrs.</param>
        /// <returns>The read bytes.</returns>
        [NotNull]
        public override async Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            MustBeInitialized();
            if (bytesToRead < 1) {
                if (bytesToRead == 0) {
                    return new AsyncReadResult(Array.Empty<byte>());
                }
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            // If read chunking is disabled, just make 1 read with the full size.
            if (_readChunkSize == -1) {
                return await InnerReadChunkAsync(bytesToRead).ConfigureAwait(false);
            }

            // If read size is less than chunk size, just read that from the device.
            if (bytesToRead <= _readChunkSize) {
                return await ReadAsyncDataWithMaxChunkSize(bytesToRead).ConfigureAwait(false);
            }

            var outBuffer = new byte[bytesToRead];
            var outBufferIndex = 0;
            while (bytesToRead > 0) {
                // Chunking needed: The amount of data to read is larger than chunk size.
                var count = Math.Min(_readChunkSize, bytesToRead);
                var result = await ReadAsyncDataWithMaxChunkSize(count).ConfigureAwait(false);
                // An empty chunk ends the loop; the caller gets the empty result, not the partly
                // filled array.
                if (result.Buffer.Length == 0) {
                    return result;
                }
                Array.Copy(result.Buffer, 0, outBuffer, outBufferIndex, result.Buffer.Length);
                outBufferIndex += result.Buffer.Length;
                bytesToRead -= result.Buffer.Length;
            }

            return new AsyncReadResult(outBuffer);
        }

        /// <summary>
        /// Writes a number of bytes to the device and blocks until all bytes are written.
        /// </summary>
        /// <param name="data">The bytes to write.</param>
        /// <exception cref="IOException">Something went wrong when writing to the device.</exception>
        /// <exception cref="InvalidOperationException"><see cref="IDevice.Initialize"/> was not called before this call.</exception>
        /// <exception cref="ObjectDisposedException">Device and all of its dependencies are disposed.</exception>
        public override void Write(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();

            // Padding happens before logging, so the log shows the exact bytes sent, including the
            // zero padding.
            var bufferToWrite = GetPaddedData(data);
            LogOutgoingData(bufferToWrite);
            _baseDevice.Write(bufferToWrite);
        }

        public override Task WriteAsync(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();

            var bufferToWrite = GetPaddedData(data);
            LogOutgoingData(bufferToWrite);
            return _baseDevice.WriteAsync(bufferToWrite);
        }

        /// <inheritdoc />
        public override void ResetReadBuffer()
        {
            base.ResetReadBuffer();
            // Marks the local chunk as used up after the base device resets, so stale buffered
            // bytes are never returned. The 338 check keeps the buffer length equal to the chunk
            // size, so this gives zero bytes left.
            _readBufferIndex = _readChunkSize;
        }

        #endregion

        #region Private members

        /// <exception cref="ArgumentException"><paramref name="bytesToRead"/> is larger than <see cref="ReadChunkSize"/></exception>
        private byte[] ReadDataWithMaxChunkSize(int bytesToRead)
        {
            // Read chunking is disabled, or we are explicitly reading less than chunk size.
            if (_readChunkSize != -1 && bytesToRead > _readChunkSize)
            {
                throw new ArgumentException($"bytesToRead ({bytesToRead}) cannot be larger than readChunkSize ({_readChunkSize})");
            }

            var dataBuffer = new byte[bytesToRead];
            // With no buffer yet, zero bytes are left.
            var bytesLeft = (_readBuffer?.Length - _readBufferIndex) ?? 0;
            if (bytesLeft >= bytesToRead)
            {
                if (_readBuffer == null) {
                        throw new InvalidOperationException("_readBuffer should not be null.");                
                }
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesToRead);
                _readBufferIndex += bytesToRead;
                return dataBuffer;
            }

            // Leftover buffered bytes go at the front of the result, and the rest comes from a new
            // chunk.
            if (bytesLeft > 0)
            {
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesLeft);
            }

            var dataBufferIndex = bytesLeft;
            var bytesLeftToRead = bytesToRead - bytesLeft;

            // A whole chunk is always requested, not just the missing part, so the surplus stays
            // buffered for later reads.
            var tmpReadBuffer = InnerReadChunk(_readChunkSize);
            if (tmpReadBuffer == null)
            {
                // On a null or empty chunk, _readBuffer and the index are unchanged, so leftover
                // bytes are still served by the next read.
                return null;
            }

            if (tmpReadBuffer.Length == 0)
            {
                return Array.Empty<byte>();
            }

            _readBuffer = (tmpReadBuffer);
            // Buffering relies on every chunk having exactly _readChunkSize bytes; a short read,
            // such as one after a timeout, throws here.
            if (_readBuffer.Length != _readChunkSize)
            {
                throw new BufferedDeviceException("Expected baseDevice to read {0} bytes but got {1}", _readChunkSize, _readBuffer.Length);
            }

            // Example: chunk 64, 10 bytes left and a request of 30 give 10 leftover bytes plus 20
            // new ones; the index becomes 20, so 44 bytes stay buffered.
            Array.Copy(_readBuffer, 0, dataBuffer, dataBufferIndex, bytesLeftToRead);
            _readBufferIndex = bytesLeftToRead;
            return dataBuffer;
        }

        /// <exception cref="ArgumentException"><paramref name="bytesToRead"/> is larger than <see cref="ReadChunkSize"/></exception>
        private async Task<AsyncReadResult> ReadAsyncDataWithMaxChunkSize(int bytesToRead)
        {
            // Read chunking is disabled, or we are explicitly reading less than chunk size.
            if (_readChunkSize != -1 && bytesToRead > _readChunkSize) {
                throw new ArgumentException($"bytesToRead ({bytesToRead}) cannot be larger than readChunkSize ({_readChunkSize})");
            }

            var bytesLeft = _readBuffer == null ? 0 : _readBuffer.Length - _readBufferIndex;
            var dataBuffer = new byte[bytesToRead];
            if (bytesLeft >= bytesToRead) {
                if (_readBuffer == null) {
                    throw new InvalidOperationException("_readBuffer should not be null.");
                }
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesToRead);
                _readBufferIndex += bytesToRead;
                return new AsyncReadResult(dataBuffer);
            }

            if (bytesLeft > 0) {
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesLeft);
            }

            var dataBufferIndex = bytesLeft;
            var bytesLeftToRead = bytesToRead - bytesLeft;

            // Same steps as the synchronous version. There is no null check because
            // AsyncReadResult never holds a null buffer.
            var invocationResult = await InnerReadChunkAsync(_readChunkSize).ConfigureAwait(false);
            var tmpReadBuffer = invocationResult.Buffer;
            if (tmpReadBuffer.Length == 0)
            {
                return new AsyncReadResult(Array.Empty<byte>());
            }

            _readBuffer = (tmpReadBuffer);
            if (_readBuffer.Length != _readChunkSize) {
                throw new BufferedDeviceException("Expected baseDevice to read {0} bytes but got {1}", _readChunkSize, _readBuffer.Length);
            }

            Array.Copy(_readBuffer, 0, dataBuffer, dataBufferIndex, bytesLeftToRead);
            _readBufferIndex = bytesLeftToRead;
            return new AsyncReadResult(dataBuffer);
        }
             
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] InnerReadChunk(int bytesToRead)
        {
            // Every read from the base device passes through here, so incoming traffic is logged
            // once per device read.
            var readData = _baseDevice.Read(bytesToRead);
            LogIncomingData(readData);
            return readData;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<AsyncReadResult> InnerReadChunkAsync(int bytesToRead)
        {
            var readData = await _baseDevice.ReadAsync(bytesToRead).ConfigureAwait(false);
            LogIncomingData(readData.Buffer);
            return readData;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LogIncomingData(byte[] data) {
            // Null and empty reads are not logged. The IsDebugEnabled check avoids hex conversion
            // when debug logging is off.
            if (data == null || data.Length == 0 || !Logger.IsDebugEnabled)
            {
                return;
            }
            Logger.Debug("<< " + data.ToHexString());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LogOutgoingData(byte[] data)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(">> " + data.ToHexString());
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void MustBeInitialized()
        {
            if (false == IsInitialized)
            {
                throw new InvalidOperationException("Initialized must be called first");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] GetPaddedData(byte[] data)
        {
            // -1 passes the data through unpadded and without a copy.
            if (_writeChunkSize == -1)
            {
                return data;
            }

            var length = data.Length;
            // The data length is the size that is rounded up. Example: chunk 64 and 100 bytes give
            // a 128-byte array with 28 trailing zero bytes.
            return BufferHelpers.PadBufferToChunkSize(data, _writeChunkSize, length);
        }

        #endregion


        /// <summary>
        /// Visualize the state of this object.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string ToString() {
            string chunkSizeToString(int chunkSize) {
                return chunkSize == 0 ? "disabled" : chunkSize + " bytes";
            }
            return string.Format("BufferedDevice:\n Base Device Type: {0}\n Chunk Size      : {1}\n Base Device     : {2}",
                _baseDevice.GetType(),
                $"Read {chunkSizeToString(_readChunkSize)}, Write {chunkSizeToString(_writeChunkSize)}",
                _baseDevice);
        }
    }
}
