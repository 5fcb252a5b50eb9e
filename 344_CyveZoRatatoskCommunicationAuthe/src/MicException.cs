namespace CyveZo.Ratatosk.Communication.Authentication
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines an exception that is thrown in regards to Mic calculation
    /// </summary>
    [Serializable]
    public class MicException : AuthenticationException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MicException"/> class.
        /// </summary>
        public MicException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicException"/> class with a message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public MicException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicException"/> class with a message and an inner exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that caused this exception.</param>
        public MicException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicException"/> class from serialization info.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected MicException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
