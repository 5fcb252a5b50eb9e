/*
 * Base type for connection-oriented channel errors; the connect, data-size and timeout channel
 * exceptions derive from it, so one catch handles them all, and it is itself a CPDException.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ConnectionOrientedChannelException : CPDException
    {
        public ConnectionOrientedChannelException()
        {
        }

        public ConnectionOrientedChannelException(string message)
            : base(message)
        {
        }

        public ConnectionOrientedChannelException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ConnectionOrientedChannelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
