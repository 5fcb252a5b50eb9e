using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// Has no extra fields, so the base serialization constructor is enough.
    /// </summary>
    [Serializable]
    public class HciDisconnectedException : HciException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HciDisconnectedException"/> class.
        /// </summary>
        public HciDisconnectedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciDisconnectedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public HciDisconnectedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciDisconnectedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public HciDisconnectedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciDisconnectedException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HciDisconnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
