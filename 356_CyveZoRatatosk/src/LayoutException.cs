/*
 * Declares a serializable RatatoskException subtype with the same constructor set: plain, message,
 * message with inner exception, and formatted variants.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LayoutException : RatatoskException
    {
        public LayoutException()
        {
        }

        public LayoutException(string msg)
            : base(msg)
        {
        }

        public LayoutException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }

        public LayoutException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first because params arguments must be the last parameter, and
        /// both the formatted message and ex reach the base.
        /// </summary>
        public LayoutException(Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        {
        }

        /// <summary>
        /// Runs when a serialized instance is read back and hands info and context to the base
        /// unchanged.
        /// </summary>
        protected LayoutException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
