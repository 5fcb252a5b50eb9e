/*
 * Serializable exception for blackboard errors that hands its message and inner exception to
 * ProductException, or first builds the message from a format string and arguments via
 * ExceptionHelpers.SafeStringFormat.
 */
using CyveZo.Ratatosk.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Product
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class BlackboardException : ProductException
    {
        protected BlackboardException() { }

        public BlackboardException(string message) : base(message) { }

        public BlackboardException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// A call passing just a string and an Exception binds to the (message, innerException)
        /// overload, not this params form.
        /// </summary>
        public BlackboardException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args)) { }
        public BlackboardException(Exception ex, string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args), ex) { }

        /// <summary>
        /// Deserialization constructor that rebuilds the exception from serialized data.
        /// </summary>
        protected BlackboardException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
