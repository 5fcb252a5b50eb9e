/*
 * Event data for a timed-out item, holding its sequence number, the item and an elapsed time, all
 * set once by the constructor and read-only after.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.PacketQueue
{
    using System;

    public class ItemTimeoutEventArgs<T> : EventArgs
    {
        public long SequenceNumber { get; }
        public T Item { get; }
        public TimeSpan Elapsed { get; }

        public ItemTimeoutEventArgs(long sequenceNumber, T item, TimeSpan elapsed)
        {
            this.SequenceNumber = sequenceNumber;
            this.Item = item;
            this.Elapsed = elapsed;
        }

        public override string ToString()
        {
            // The item is left out of this text, so logs show only the sequence number and elapsed
            // time.
            return $"{nameof(SequenceNumber)}: {SequenceNumber}, {nameof(Elapsed)}: {Elapsed}";
        }
    }
}
