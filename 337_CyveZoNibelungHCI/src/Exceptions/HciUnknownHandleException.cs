using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.HCI.Exceptions
{
    /// <summary>
    /// Derives from HciInvalidOperationException, so handlers catching that type also catch unknown
    /// handles.
    /// </summary>
    [Serializable]
    public class HciUnknownHandleException : HciInvalidOperationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HciUnknownHandleException"/> class.
        /// </summary>
        public HciUnknownHandleException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciUnknownHandleException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public HciUnknownHandleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciUnknownHandleException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="inner">The inner.</param>
        public HciUnknownHandleException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HciUnknownHandleException"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected HciUnknownHandleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
