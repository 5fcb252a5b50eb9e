using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Communication.Base.HCI;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// Carries no extra state; serialization uses only the base HciException data.
    /// </summary>
    [Serializable]
    public class OutOfHighPriorityConnectionsException : HciException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OutOfHighPriorityConnectionsException"/> class.
        /// </summary>
        public OutOfHighPriorityConnectionsException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutOfHighPriorityConnectionsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public OutOfHighPriorityConnectionsException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutOfHighPriorityConnectionsException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public OutOfHighPriorityConnectionsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutOfHighPriorityConnectionsException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected OutOfHighPriorityConnectionsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
