/*
 * Treats an invalid pairing as a CPDTimeoutException, so code catching timeouts or
 * ConnectException also receives it; both message constructors record ConnectFailPhase.NotFailed.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Nibelung.CPD.Device;

    [Serializable]
    public class InvalidPairingException : CPDTimeoutException
    {
        public InvalidPairingException()
        {
        }

        public InvalidPairingException(string message)
            : base(ConnectFailPhase.NotFailed, message)
        {
        }

        public InvalidPairingException(string message, Exception inner)
            : base(ConnectFailPhase.NotFailed, message, inner)
        {
        }

        protected InvalidPairingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
