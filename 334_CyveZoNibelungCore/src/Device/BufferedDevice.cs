using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using NLog;

namespace CyveZo.Nibelung.Core.Device
{
    /// <summary>
    /// Wraps an inner device with buffering capabilities:
    ///     a. Read reads in chunks of the specified size: i.e is tries to read with chunks of the specified size and serves reads to the user from
    ///        its buffer. When the buffer is empty, a new chunk is read from the base device.
    ///        A read with bytesCount larger than chunk size will just return just the chunk size until the base device chunk read is complete and
    ///        an additional read is required.
    ///
    ///     b. Write pads the data to write with zeroes at the end to the chunkSize factor
    /// </summary>
    public class BufferedDevice<T> : DeviceProxy<T>
        where T : class, IDevice
    {
        private static readonly ILogger Logger = LogManager.GetLogger("BufferedDataLogger");

        private readonly T _baseDevice;
        private readonly int _readChunkSize;
        private readonly int _writeChunkSize;

        private byte[] _readBuffer;
        private int _readBufferIndex;

        /// <summary>
        /// Chunk sizes must be at least 1, or exactly -1 to turn chunking off. Any other value
        /// throws.
        /// </summary>
        public BufferedDevice(T baseDevice, int readChunkSize, int writeChunkSize)
            : base(baseDevice)
        {
            if (readChunkSize < 1 && readChunkSize != -1)
            {
                throw new ArgumentOutOfRangeException(nameof(readChunkSize));
            }

            if (writeChunkSize < 1 && writeChunkSize != -1)
            {
                throw new ArgumentOutOfRangeException(nameof(writeChunkSize));
            }

            _baseDevice = baseDevice;
            _readChunkSize = readChunkSize;
            _writeChunkSize = writeChunkSize;
            // Setting the index to the chunk size makes the buffer look empty, so the first read
            // fetches a fresh chunk.
            _readBufferIndex = readChunkSize;
        }

        public T BaseDevice => _baseDevice;

        public int ReadChunkSize => _readChunkSize;

        public int WriteChunkSize => _writeChunkSize;

        public override byte[] Read(int bytesToRead)
        {
            MustBeInitialized();

            if (bytesToRead < 1)
            {
                if (bytesToRead == 0)
                {
                    return Array.Empty<byte>();
                }

                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            if (_readChunkSize == -1)
            {
                return InnerReadChunk(bytesToRead);
            }

            // One buffered read is enough here, because a single refill always covers a request no
            // larger than a chunk.
            if (bytesToRead <= _readChunkSize)
            {
                return ReadDataWithMaxChunkSize(bytesToRead);
            }

            // More than 1 chunk to read

            var outBuffer = new byte[bytesToRead];
            var outBufferIndex = 0;

            // Read in chunks until done
            while (bytesToRead > 0)
            {
                var chunkBytesToRead = Math.Min(_readChunkSize, bytesToRead);

                var chunkBuffer = ReadDataWithMaxChunkSize(chunkBytesToRead);

                // On null or empty the partial data already copied is thrown away and that chunk
                // result is returned instead. The buffered bytes that were read stay consumed.
                if (chunkBuffer == null || chunkBuffer.Length == 0)
                {
                    // Cancelled or error?
                    return chunkBuffer;
                }

                // Each chunk read returns either exactly the requested count or exits early, so
                // the loop ends as soon as bytesToRead reaches 0.
                Array.Copy(chunkBuffer, 0, outBuffer, outBufferIndex, chunkBuffer.Length);
                    
                outBufferIndex += chunkBuffer.Length;
                bytesToRead -= chunkBuffer.Length;
            }

            // return what we got
            return outBuffer;
        }

        public override async Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            MustBeInitialized();

            if (bytesToRead < 1)
            {
                if (bytesToRead == 0)
                {
                    return new AsyncReadResult(Array.Empty<byte>());
                }

                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            if (_readChunkSize == -1)
            {
                return await InnerReadChunkAsync(bytesToRead).ConfigureAwait(false);
            }

            if (bytesToRead <= _readChunkSize)
            {
                return await ReadAsyncDataWithMaxChunkSize(bytesToRead).ConfigureAwait(false);
            }

            // More than 1 chunk to read

            var outBuffer = new byte[bytesToRead];
            var outBufferIndex = 0;

            // Read in chunks until done
            while (bytesToRead > 0)
            {
                var chunkBytesToRead = Math.Min(_readChunkSize, bytesToRead);

                var chunkBuffer = (await ReadAsyncDataWithMaxChunkSize(chunkBytesToRead).ConfigureAwait(false)).Buffer;

                // The async path gets its buffer from an AsyncReadResult and checks only for
                // empty. Unlike the sync path it does not look for null.
                if (chunkBuffer.Length == 0)
                {
                    // Nothing read, can't continue
                    return new AsyncReadResult(chunkBuffer);
                }

                Array.Copy(chunkBuffer, 0, outBuffer, outBufferIndex, chunkBuffer.Length);

                outBufferIndex += chunkBuffer.Length;
                bytesToRead -= chunkBuffer.Length;
            }

            // return what we got
            return new AsyncReadResult(outBuffer);
        }

        public override void Write(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();

            // The padded data is logged, so the log shows the exact bytes sent to the base device.
            var paddedData = GetPaddedData(data);

            LogOutgoingData(paddedData);

            _baseDevice.Write(paddedData);
        }

        public override async Task WriteAsync(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();

            var paddedData = GetPaddedData(data);

            LogOutgoingData(paddedData);

            await _baseDevice.WriteAsync(paddedData).ConfigureAwait(false);
        }

        public override void ResetReadBuffer()
        {
            base.ResetReadBuffer();

            // This matches the constructor's empty state. The old buffer stays allocated but is
            // treated as fully consumed.
            _readBufferIndex = _readChunkSize; // Forces a new read from base on next read
        }

        private byte[] ReadDataWithMaxChunkSize(int bytesToRead)
        {
            // With chunking off (-1) this check is skipped, but in that case callers never reach
            // this method.
            if (_readChunkSize != -1 && bytesToRead > _readChunkSize)
            {
                throw new ArgumentException($"bytesToRead ({bytesToRead}) cannot be larger than readChunkSize ({_readChunkSize})");
            }

            // Read from current buffer, if data available
            var outBuffer = new byte[bytesToRead];

            // Bytes left in the buffer are still unread. Before the first fill this is 0.
            var bytesLeftInReadBuffer = _readBuffer?.Length - _readBufferIndex ?? 0;

            // Check if requested read can be fulfilled by data in buffer
            if (bytesLeftInReadBuffer >= bytesToRead)
            {
                // All available in buffer
                Array.Copy(_readBuffer, _readBufferIndex, outBuffer, 0, bytesToRead);
                _readBufferIndex += bytesToRead;

                return outBuffer;
            }

            // Some, or all the data required, need to be read from the underlying device

            if (bytesLeftInReadBuffer > 0)
            {
                // Read what we got from remaining buffer - if any
                Array.Copy(_readBuffer, _readBufferIndex, outBuffer, 0, bytesLeftInReadBuffer);
            }

            // Leftover bytes go first and the rest comes from the new chunk. For example, with 3
            // bytes left and 10 requested, 3 come from the old chunk and 7 from the new one.
            var bytesRead = bytesLeftInReadBuffer;
            var bytesLeftToRead = bytesToRead - bytesLeftInReadBuffer;

            // A whole chunk is always read, even when fewer bytes are needed, and the remainder is
            // kept for later reads.
            var readBuffer = InnerReadChunk(_readChunkSize);

            if (readBuffer == null)
            {
                // Error
                return null;
            }

            if (readBuffer.Length == 0)
            {
                // Nothing read, can't continue
                return Array.Empty<byte>();
            }

            // The buffer is replaced before the length check. A short read therefore throws, but
            // the short buffer stays stored and later reads use it.
            _readBuffer = readBuffer;

            if (_readBuffer.Length != _readChunkSize)
            {
                throw new BufferedDeviceException("Expected baseDevice to read {0} bytes but got {1}", _readChunkSize, _readBuffer.Length);
            }

            // Now we can use the local buffer to serve the read
            Array.Copy(_readBuffer, 0, outBuffer, bytesRead, bytesLeftToRead);

            // Update buffer index
            _readBufferIndex = bytesLeftToRead;

            // Return what we got
            return outBuffer;
        }

        private async Task<AsyncReadResult> ReadAsyncDataWithMaxChunkSize(int bytesToRead)
        {
            if (_readChunkSize != -1 && bytesToRead > _readChunkSize)
            {
                throw new ArgumentException($"bytesToRead ({bytesToRead}) cannot be larger than readChunkSize ({_readChunkSize})");
            }

            // Read from current buffer, if data available
            var bytesLeftInReadBuffer = _readBuffer == null ? 0 : _readBuffer.Length - _readBufferIndex;

            var dataBuffer = new byte[bytesToRead];

            // Check if requested read can be fulfilled by data in buffer
            if (bytesLeftInReadBuffer >= bytesToRead)
            {
                // All available in buffer
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesToRead);
                _readBufferIndex += bytesToRead;

                return new AsyncReadResult(dataBuffer);
            }

            // Some, or all the data required, need to be read from the underlying device

            if (bytesLeftInReadBuffer > 0)
            {
                // Read what we got from remaining buffer - if any
                Array.Copy(_readBuffer, _readBufferIndex, dataBuffer, 0, bytesLeftInReadBuffer);
            }

            var dataBufferIndex = bytesLeftInReadBuffer;
            var bytesLeftToRead = bytesToRead - bytesLeftInReadBuffer;

            var readBuffer = (await InnerReadChunkAsync(_readChunkSize).ConfigureAwait(false)).Buffer;

            if (readBuffer.Length == 0)
            {
                // Nothing read, can't continue
                return new AsyncReadResult(Array.Empty<byte>());
            }

            _readBuffer = readBuffer;

            if (_readBuffer.Length != _readChunkSize)
            {
                throw new BufferedDeviceException("Expected baseDevice to read {0} bytes but got {1}", _readChunkSize, _readBuffer.Length);
            }

            // Now we can use the local buffer to serve the read
            Array.Copy(_readBuffer, 0, dataBuffer, dataBufferIndex, bytesLeftToRead);

            // Update buffer index
            _readBufferIndex = bytesLeftToRead;

            // Return what we got
            return new AsyncReadResult(dataBuffer);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] InnerReadChunk(int bytesToRead)
        {
            var data = _baseDevice.Read(bytesToRead);

            LogIncomingData(data);

            return data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<AsyncReadResult> InnerReadChunkAsync(int bytesToRead)
        {
            var result = await _baseDevice.ReadAsync(bytesToRead).ConfigureAwait(false);

            LogIncomingData(result.Buffer);

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LogIncomingData(byte[] data)
        {
            // Empty and null reads are not logged, which keeps timeouts from filling the log.
            if (data != null && data.Length != 0 && Logger.IsDebugEnabled)
            {
                Logger.Debug("<< " + data.ToHexString(false));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void LogOutgoingData(byte[] data)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(">> " + data.ToHexString(false));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void MustBeInitialized()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Initialized must be called first");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] GetPaddedData(byte[] data)
        {
            if (_writeChunkSize == -1)
            {
                return data;
            }

            var inputLength = data.Length;

            // Pads the data with zeroes up to a multiple of the write chunk size.
            return BufferHelpers.PadBufferToChunkSize(data, _writeChunkSize, inputLength);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Both disabled (-1) and other non-positive values are shown as "disabled".
            string chunkSizeToString(int chunkSize) => chunkSize > 0 ? chunkSize + " bytes" : "disabled";

            return $"BufferedDevice:\n Base Device Type: {_baseDevice.GetType()}\n Chunk Size      : {"Read " + chunkSizeToString(_readChunkSize) + ", Write " + chunkSizeToString(_writeChunkSize)}\n Base Device     : {_baseDevice}";
        }
    }

    [Serializable]
    public class BufferedDeviceException : DeviceException
    {
        public BufferedDeviceException()
        {
        }

        public BufferedDeviceException(string message)
            : base(message)
        {
        }

        public BufferedDeviceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The args are merged into the message by SafeStringFormat.
        /// </summary>
        public BufferedDeviceException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected BufferedDeviceException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
