/*
 * Signals a timeout on a connection-oriented channel; it derives from
 * ConnectionOrientedChannelException, not CPDTimeoutException, so a catch for CPDTimeoutException
 * does not receive it.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ConnectionOrientedChannelTimeoutException : ConnectionOrientedChannelException
    {
        public ConnectionOrientedChannelTimeoutException()
        {
        }

        public ConnectionOrientedChannelTimeoutException(string message)
            : base(message)
        {
        }

        public ConnectionOrientedChannelTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ConnectionOrientedChannelTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
