/*
 * Base exception for ATT-level failures. The response exceptions and AttReliableWriteException
 * derive from it, so one catch of this type covers them all.
 */
using CyveZo.Nibelung.Core;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions
{
    [Serializable]
    public class AttException : Exception
    {
        public AttException()
        {
        }

        public AttException(string message)
            : base(message)
        {
        }

        public AttException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The format and arguments pass through ExceptionHelpers.SafeStringFormat before becoming
        /// the message.
        /// </summary>
        public AttException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected AttException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
