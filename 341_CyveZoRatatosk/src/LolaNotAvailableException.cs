/*
 * Lola exception subtype with no state of its own, distinguished only by its type. Unlike
 * LolaInfoException, it has no constructor that takes both a Side and an inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaNotAvailableException : LolaException
    {
        public LolaNotAvailableException()
        {
        }
        public LolaNotAvailableException(string message) : base(message)
        {
        }
        public LolaNotAvailableException(Side side, string message) : base(side, message)
        {
        }
        public LolaNotAvailableException(string message, Exception inner) : base(message, inner)
        {
        }
        protected LolaNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
