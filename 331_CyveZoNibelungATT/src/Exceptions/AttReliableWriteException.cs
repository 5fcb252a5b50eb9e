/*
 * Exception for ATT reliable-write failures; it derives from AttException and adds no members, so
 * it differs from its base only by type.
 */
using CyveZo.Nibelung.Core;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions
{
    [Serializable]
    public class AttReliableWriteException : AttException
    {
        public AttReliableWriteException()
        {
        }

        public AttReliableWriteException(string message) : base(message)
        {
        }

        public AttReliableWriteException(string message, Exception inner) : base(message, inner)
        {
        }

        public AttReliableWriteException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// Serialization constructor; only base state is restored because this class stores nothing
        /// of its own.
        /// </summary>
        protected AttReliableWriteException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
