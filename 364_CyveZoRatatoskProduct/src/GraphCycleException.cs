/*
 * Defines an exception type that extends BlackboardException and only passes a message, and
 * optionally an inner exception, to the base class. The overloads differ only in how the message
 * is built: a fixed resource text, a caller string, or a format string with arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    [SuppressMessage("Sonar Code Smell", "S3925:The \"ISerializable\" pattern should be correctly implemented",
        Justification = "Fulfilled in BlackboardException base class")]
    [SuppressMessage("Design", "CA1032:Implement standard exception constructors",
        Justification = "This exception cannot make sense without a specific message")]
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class GraphCycleException : BlackboardException
    {
        public GraphCycleException()
            : base(Resources.GraphCycleException)
        {
        }

        public GraphCycleException(string message) : base(message)
        {
        }

        public GraphCycleException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// A call with just one string binds to the (string) overload, not this one, so formatting
        /// only happens when arguments are given.
        /// </summary>
        public GraphCycleException(string format, params object[] args) : base(
            ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <summary>
        /// The inner exception comes first so that the format arguments can follow as params.
        /// </summary>
        public GraphCycleException(Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        {
        }

        /// <summary>
        /// Restores the state of a serialized instance by passing it to the base class.
        /// </summary>
        protected GraphCycleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
