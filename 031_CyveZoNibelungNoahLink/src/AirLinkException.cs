using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.NoahLink
{
    /// <summary>
    /// The exception that is thrown when an AirLINK related error occurs.
    /// </summary>
    /// <remarks>
    /// This exception isn't currently thrown by the SDK in reality, this class exists to help consumers.
    /// </remarks>
    [Serializable]
    public class AirLinkException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AirLinkException" /> class.
        /// </summary>
        public AirLinkException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AirLinkException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public AirLinkException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AirLinkException" /> class with a specified error message and an inner exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public AirLinkException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AirLinkException" /> class with a formatted string.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The args used for the format string.</param>
        public AirLinkException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args)) { }

        /// <summary>
        /// Used by the runtime to (de-)serialize the exception.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        protected AirLinkException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
