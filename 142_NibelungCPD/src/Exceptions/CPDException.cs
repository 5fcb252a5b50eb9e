/*
 * Serves as the root exception type for this library: each of the other exception types declared
 * alongside it derives from it, directly or through an intermediate type.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class CPDException : Exception
    {
        public CPDException()
        {
        }

        public CPDException(string message) : base(message)
        {
        }

        public CPDException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The text is formatted by ExceptionHelpers.SafeStringFormat before it reaches Exception,
        /// so the stored Message is already the finished string.
        /// </summary>
        public CPDException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first so it cannot be taken for one of the format arguments in
        /// the params array.
        /// </summary>
        public CPDException(Exception inner, string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args), inner)
        {
        }

        protected CPDException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
