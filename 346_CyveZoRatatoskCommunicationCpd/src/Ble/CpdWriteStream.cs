using System;
using Nibelung.CPD.Device.COC;
using System.IO;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    internal sealed class CpdWriteStream : Stream
    {
        private readonly global::Nibelung.CPD.Device.COC.ICoChannel _coChannel;
        /// <summary>
        /// The SDU size is read once, so a later change on the channel is not picked up.
        /// </summary>
        private readonly int _sduSize;
        private bool _isConnected;
        /// <summary>
        /// By default the property for timeout when stream wants to write to channel,
        /// will be same as the timeout for waiting for credits.
        /// From external client this value can be changed if a write will require longer time.
        /// </summary>
        private TimeSpan _waitForCreditsTimeout = TimeSpan.FromSeconds(5);
        private readonly TimeSpan _waitForCreditSpinTime = TimeSpan.FromMilliseconds(200);
        private readonly object _writeLock = new object();

        // Cp L2CAP frame header size according Bluetooth specifications.
        private const int HeaderSize = 2;

        public CpdWriteStream( global::Nibelung.CPD.Device.COC.ICoChannel coChannel)
        {
            this._coChannel = coChannel ?? throw new ArgumentNullException(nameof(coChannel));
            this._sduSize = this._coChannel.SlaveMaxSduSize;
            this._isConnected = true;
            this._coChannel.OnDisconnected += this.OnChannelDisconnectEvent;
        }

        #region Properties

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override bool CanTimeout => true;

        /// <summary>
        /// ReadTimeout is reused here as the credit-wait timeout and also as the channel write
        /// timeout.
        /// </summary>
        public override int ReadTimeout { get => (int)_waitForCreditsTimeout.TotalMilliseconds; set => _waitForCreditsTimeout = value >= 0 ? TimeSpan.FromMilliseconds(value) : throw new ArgumentOutOfRangeException(nameof(value), "ReadTimeout must be greater than or equal to zero."); }

        public override long Length => 0;

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        #endregion
        
        public override void Flush()
        {
        }
        /// <summary>
        /// Sends count bytes in chunks sized by the currently available credits. The lock keeps
        /// concurrent writes from interleaving their chunks.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || offset >= buffer.Length)
                throw new ArgumentException("Offset must be less than the buffer", nameof(offset));
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentException("count must be less than size of buffer-offset", nameof(count));
            // A count of 0 passes validation but sends nothing.
            if (count <= 0)
                return;

            // Bind until all the data have been transferred.            
            lock (this._writeLock)
            {
                // The parameter count is the amount of data from buffer that should be sent.
                // But because buffer can contain more raw data than could be sent with a max
                // number of credits need to loop until all has been sent. 1 credit is 1 SDU 
                int dataOffset = 0;
                while (dataOffset < count)
                {
                    // WaitForCredits returns silently on timeout or disconnect. The two checks
                    // below turn those outcomes into exceptions.
                    this.WaitForCredits();

                    // If link is disconnected it is no matter to continue.
                    if (!this._isConnected)
                    {
                        throw new InvalidOperationException("Channel has been disconnected");
                    }

                    int credits = this._coChannel.AvailableCredits;
                    // After waiting for credits it can still be wrong credit value.
                    if (credits == 0)
                    {
                        throw new TimeoutException($"No credits became available within timeout: {this._waitForCreditsTimeout}");
                    }

                    // Check if the new data is more than can be sent in one write. 
                    int maxCreditsSize = (credits * this._sduSize);

                    // Calculate the amount of data that shall be send.
                    int remainingDataAmount = count - dataOffset;

                    // Adjust max to the payload-size (minus the header) when sending with credits.
                    int sendAmount = Math.Min((maxCreditsSize - (credits * HeaderSize)), remainingDataAmount);

                    // Create an array for the data.
                    var sendBuffer = new byte[sendAmount];

                    // Copy selected data from input buffer into output buffer.
                    Array.Copy(buffer, dataOffset + offset, sendBuffer, 0, sendAmount);

                    // Write to _coChannel with:
                    //  + the same timeout as the WaitForCredits (note: these values might not be the same during execution)
                    //  + the buffer data to send
                    this._coChannel.Write(TimeSpan.FromMilliseconds(this.ReadTimeout), sendBuffer);

                    // Advances by the amount sent, so the next pass resumes copying right after
                    // the last chunk.
                    dataOffset += sendAmount;
                }
            }
        }

        /// <summary>
        /// Polls in 200 ms slices until credits arrive, the link drops, or _waitForCreditsTimeout
        /// elapses. With the default of 5 seconds that is about 25 slices. Any slice already
        /// started runs to completion, so the total can slightly exceed the timeout.
        /// </summary>
        private void WaitForCredits()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                // If link is disconnected it is no matter to continue.
                if (!this._isConnected)
                {
                    break;
                }

                // Wait for new credit to become available
                if(this._coChannel.WaitForAvailableCredits(this._waitForCreditSpinTime))
                {
                    return;
                }
            }
            while(sw.Elapsed < this._waitForCreditsTimeout);
            // If the while comparision was false, we got caught in while loop unitl the timeout passed.
        }

        public override int Read(byte[] buffer, int offset, int count)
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


        /// <summary>
        /// This is only a flag. A write already inside the channel call is not interrupted, and the
        /// flag is checked on the next loop pass.
        /// </summary>
        private void OnChannelDisconnectEvent(object sender, CoChannelDisconnectEventArgs e)
        {
            this._isConnected = false;
        }

        protected override void Dispose(bool disposing) 
        {
            this._coChannel.OnDisconnected -= this.OnChannelDisconnectEvent;
            base.Dispose(disposing);
        }
    }
}
