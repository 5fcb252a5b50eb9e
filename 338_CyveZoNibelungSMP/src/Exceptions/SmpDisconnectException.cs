/*
 * Message-only SmpException subtype with four constructors; it adds no fields, so serialization is
 * left entirely to Exception.
 */
using System;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpDisconnectException : SmpException
    {
        public SmpDisconnectException()
        {
        }

        public SmpDisconnectException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the given exception as InnerException.
        /// </summary>
        public SmpDisconnectException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpDisconnectException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
