/*
 * Exception type derived from CommunicationException that forwards a message and an optional inner
 * exception to the base constructors. Unlike its sibling exceptions, it has no Side overloads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class MicVerificationException : CommunicationException
    {
        public MicVerificationException() : base() { }

        public MicVerificationException(string message) : base(message) { }

        public MicVerificationException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// The serialization runtime calls this constructor when it rebuilds a [Serializable]
        /// instance.
        /// </summary>
        protected MicVerificationException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
