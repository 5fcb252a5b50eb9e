using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Thrown when a request to get a hsm cipher, message transformer, or mic is used
    /// but no hsm connection is present.
    /// </summary>
    [Serializable]
    public class HsmUnavailableException : CyveZo.Ratatosk.CommunicationException
    {
        /// <summary>
        /// unmodified constructor just passing through to the base class
        /// </summary>
        public HsmUnavailableException() { }
        /// <summary>
        /// unmodified constructor just passing through to the base class
        /// </summary>
        public HsmUnavailableException(string message) : base(message) { }
        /// <summary>
        /// unmodified constructor just passing through to the base class
        /// </summary>
        public HsmUnavailableException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// unmodified constructor just passing through to the base class
        /// </summary>
        protected HsmUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
