using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// Derives from Exception directly, not HciException, so catch blocks for HciException do not
    /// catch it or its subclasses.
    /// </summary>
    [Serializable]
    public class HciInvalidOperationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HciInvalidOperationException"/> class.
        /// </summary>
        public HciInvalidOperationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciInvalidOperationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public HciInvalidOperationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciInvalidOperationException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public HciInvalidOperationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Formats through SafeStringFormat so a bad format string or mismatched args still yields
        /// an exception, and a call with a single string and no args picks the plain message
        /// overload.
        /// </summary>
        public HciInvalidOperationException(string format, params object[] args) :
            base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciInvalidOperationException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HciInvalidOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
