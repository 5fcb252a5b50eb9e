using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Nibelung.CPD.Device.COC;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    internal sealed class CpdReadStream : Stream
    {
        private readonly ICoChannel _coChannel;
        private readonly object _readBufferLock = new object();
        private readonly System.Threading.AutoResetEvent _readBufferReady = new System.Threading.AutoResetEvent(false);
        private byte[] _readBuffer;
        private TimeSpan _readTimeout = TimeSpan.FromSeconds(5);

        public CpdReadStream(ICoChannel coChannel)
        {
            this._readBuffer = Array.Empty<byte>();
            this._coChannel = coChannel;
            this._coChannel.OnCocDataReceived += this.OnCocDataReceived;
        }

        #region Properties

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override bool CanTimeout => true;

        /// <summary>
        /// A value of 0 makes Read fail at once when no data is buffered. Negative values are
        /// rejected.
        /// </summary>
        public override int ReadTimeout { get => (int)_readTimeout.TotalMilliseconds; set => _readTimeout = value >= 0 ? TimeSpan.FromMilliseconds(value) : throw new ArgumentOutOfRangeException(nameof(value), "Read timeout must be 0 or greater."); }

        /// <summary>
        /// Length reports the bytes currently buffered but not yet read. It is not the total length
        /// of the stream.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (this._readBufferLock)
                {
                    return this._readBuffer.Length;
                }
            }
        }

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        #endregion

        #region Read logic

        /* The read logic is a bit different from typical stream implementations, since we utilize the event based nature of receiving CoCs through our CoChannel.
         * Our read logic is as follows:
         * 1) if there is already data available in the _readBuffer - return that until the the buffer is completely consumed
         * 2) If the _readBuffer is empty, we wait until we receive more data.
         *      This could either be signalled asynchronously, by having OnCocDataReceived being called, or we exceed the _readTimeout before receiving data.
         * 3) read the recieved data from _readBuffer.
         *
         * */

        private void OnCocDataReceived(CoCDataReceivedEventArgs args)
        {
            // The lock keeps the append and the signal consistent with GetBuffer, which replaces
            // _readBuffer under the same lock.
            lock (this._readBufferLock)
            {
                // Failed receive events are dropped silently and wake no waiting reader.
                if (args.IsSuccess)
                {
                    // on event, we add the received data to the _readBuffer, and then notify blocking Read calls that they can continue reading from _readBuffer
                    this._readBuffer = this._readBuffer.Concat(args.Data).ToArray();
                    this._readBufferReady.Set();
                }
            }
        }

        /// <summary>
        /// Blocks for up to ReadTimeout when nothing is buffered. It returns fewer than count bytes
        /// whenever less is buffered, and it never returns 0 on timeout; it throws TimeoutException
        /// instead.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if(buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer), "Buffer cannot be null.");
            }
            // Because offset must be below buffer.Length, an empty buffer is always rejected, even
            // when count is 0.
            if (offset < 0 || offset >= buffer.Length)
            {
                throw new ArgumentException("Offset must be within the buffer.", nameof(offset));
            }
            if(count < 0 || count > buffer.Length - offset)
            {
                throw new ArgumentException("Count must be within the buffer length.", nameof(count));
            }

            // The signal is cleared before the buffer is checked. Data that arrives after the
            // check sets it again, so that data is not missed.
            this._readBufferReady.Reset();

            // Check if there is any data in the buffer already
            var data = this.GetBuffer(buffer, offset, count);
            if (data.HasValue)
            {
                // 1) if there is already data available in the _readBuffer - return that until the the buffer is completely consumed
                return data.Value;
            }

            // 2) If the _readBuffer is empty, we wait until we receive more data.
            // This could either be signalled asynchronously, by having OnCocDataReceived being called, or we exceed the _readTimeout before receiving data.
            if(!this._readBufferReady.WaitOne(this._readTimeout))
            {
                // We did not get new data before timeout - report timeout exception.
                throw new TimeoutException($"No data was received within timeout: {this._readTimeout}.");
            }

            // 3) read the recieved data from _readBuffer.
            return this.GetBuffer(buffer, offset, count).GetValueOrDefault();
        }

        /// <summary>
        /// Returns null when nothing is buffered; otherwise it returns the number of bytes copied.
        /// For example, 8 buffered bytes with count 5 copy 5 bytes and leave 3.
        /// </summary>
        private int? GetBuffer(byte[] buffer, int offset, int count)
        {
            lock (this._readBufferLock)
            {
                if (!this._readBuffer.Any())
                    return null;

                if(count > this._readBuffer.Length)
                {
                    count = this._readBuffer.Length;
                }

                Array.Copy(this._readBuffer, 0, buffer, offset, count);

                // The unread remainder is kept as a new array, so every partial read costs a copy
                // of the rest of the buffer.
                this._readBuffer = this._readBuffer.Skip(count).ToArray();
                return count;
            }
        }

        #endregion
        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first stops a late event from calling Set on the disposed wait handle.
            this._coChannel.OnCocDataReceived -= this.OnCocDataReceived;
            this._readBufferReady.Dispose();
            base.Dispose(disposing);
        }
    }
}
