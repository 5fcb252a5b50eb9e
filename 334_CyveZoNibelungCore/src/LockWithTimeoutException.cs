/*
 * TimeoutException subtype thrown by LockWithTimeout when Monitor.TryEnter fails; the constructors
 * mirror the usual exception set plus a format-with-arguments overload.
 */
using System;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Exception class used by the LockWithTimeout class
    /// </summary>
    [Serializable]
    public class LockWithTimeoutException : TimeoutException
    {
        public LockWithTimeoutException()
        {
        }

        public LockWithTimeoutException(string message) : base(message)
        {
        }

        public LockWithTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// A call passing only a string and an Exception binds to the inner-exception constructor
        /// instead of this one, so that Exception is not formatted as an argument.
        /// </summary>
        public LockWithTimeoutException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected LockWithTimeoutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
