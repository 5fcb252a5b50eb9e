/*
 * Abstract base for this library's exceptions, so callers can catch one type; every constructor
 * only forwards to Exception, and derived types supply the concrete cases.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public abstract class RatatoskException : Exception
    {
        protected RatatoskException()
        {
        }
 
        protected RatatoskException(string message) : base(message)
        {
        }
 
        protected RatatoskException(string message, Exception innerException) : base(message, innerException)
        {
        }
 
        /// <summary>
        /// Rebuilds the exception from serialized data, matching the Serializable attribute.
        /// </summary>
        protected RatatoskException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
 
}
