/*
 * Timeout variant of LolaOperationException. None of its constructors accept a status code, so
 * StatusCode stays at its default unless deserialization restores one, and StatusMessage is
 * whatever the mapper returns for that value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaTimeoutException : LolaOperationException
    {
        public LolaTimeoutException()
        {
        }
        public LolaTimeoutException(string message) : base(message)
        {
        }
        public LolaTimeoutException(Side side, string message) : base(side, message)
        {
        }
        public LolaTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }
        public LolaTimeoutException(Side side, string message, Exception inner) : base(side, message, inner)
        {
        }
        /// <summary>
        /// Formats the message here with SafeStringFormat before handing it to the base as plain
        /// text.
        /// </summary>
        public LolaTimeoutException(Side side, string format, params object[] args) : base(side, format.SafeStringFormat(args))
        {
        }

        protected LolaTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
