/*
 * Distinguishes data-size errors on a connection-oriented channel from other channel errors; it
 * adds no state, and a catch of ConnectionOrientedChannelException also receives it.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ConnectionOrientedChannelDataSizeException : ConnectionOrientedChannelException
    {
        public ConnectionOrientedChannelDataSizeException()
        {
        }

        public ConnectionOrientedChannelDataSizeException(string message)
            : base(message)
        {
        }

        public ConnectionOrientedChannelDataSizeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ConnectionOrientedChannelDataSizeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
