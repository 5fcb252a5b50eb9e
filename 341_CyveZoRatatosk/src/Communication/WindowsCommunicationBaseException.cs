using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// General communication library exception for the Windows platform.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class WindowsCommunicationBaseException : CommunicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsCommunicationBaseException"/> class.
        /// </summary>
        public WindowsCommunicationBaseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsCommunicationBaseException"/> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        public WindowsCommunicationBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsCommunicationBaseException"/> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">Inner exception.</param>
        public WindowsCommunicationBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsCommunicationBaseException"/> class.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        protected WindowsCommunicationBaseException(SerializationInfo info, StreamingContext context)
            : base(info ?? throw new ArgumentNullException(nameof(info)), context)
        {
        }
    }
}
