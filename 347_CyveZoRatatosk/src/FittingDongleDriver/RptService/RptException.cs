/*
 * Exception type for the Rpt service layer that adds no state of its own. Every constructor
 * forwards its arguments straight to CommunicationException, so a caller can attach an optional
 * Side and an inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.FittingDongleDriver.RptService
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class RptException : CommunicationException
    {
        public RptException()
        {
        }

        public RptException(string message)
            : base(message)
        {
        }

        public RptException(Side side, string message)
            : base(side, message)
        {
        }

        public RptException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public RptException(Side side, string message, Exception inner)
            : base(side, message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor for the Serializable pattern; all stored state is restored by
        /// the base class.
        /// </summary>
        protected RptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
