/*
 * Exception for wireless session failures that carries a failure type, so callers can branch on
 * FailureTypeType instead of the message; the inner exception is optional.
 */
using System;

namespace CyveZo.Ratatosk.Communication.WirelessSession
{
    public sealed class WirelessSessionException : Exception
    {
        public WirelessSessionConnectionFailureType FailureTypeType { get; }

        public WirelessSessionException(WirelessSessionConnectionFailureType failureTypeType, string message,
            Exception exception) : base(message, exception)
        {
            FailureTypeType = failureTypeType;
        }

        public WirelessSessionException(WirelessSessionConnectionFailureType failureTypeType, string message) :
            base(message)
        {
            FailureTypeType = failureTypeType;
        }
    }
}
