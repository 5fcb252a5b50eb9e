/*
 * Timeout case of RptException, so handlers can catch it on its own while it still matches any
 * RptException or CommunicationException handler. Each constructor only forwards to RptException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.FittingDongleDriver.RptService
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RptTimeOutException : RptException
    {
        public RptTimeOutException()
        {
        }

        public RptTimeOutException(string message)
            : base(message)
        {
        }

        public RptTimeOutException(Side side, string message)
            : base(side, message)
        {
        }

        public RptTimeOutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public RptTimeOutException(Side side, string message, Exception inner)
            : base(side, message, inner)
        {
        }

        /// <summary>
        /// Matches the base serialization constructor so this Serializable subtype can be rebuilt
        /// from SerializationInfo; it restores nothing itself.
        /// </summary>
        protected RptTimeOutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
