/*
 * Marks a cancelled connection attempt as a ConnectException; both message constructors record
 * ConnectFailPhase.NotFailed, so the type rather than the phase identifies the cause.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device;

    [Serializable]
    public class ConnectionCancelException : ConnectException
    {
        public ConnectionCancelException()
        {
        }

        public ConnectionCancelException(string message)
            : base(ConnectFailPhase.NotFailed, message)
        {
        }

        public ConnectionCancelException(string message, Exception inner)
            : base(ConnectFailPhase.NotFailed, message, inner)
        {
        }

        protected ConnectionCancelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
