/*
 * Lola exception subtype with no added state. Its constructors only forward the message, an
 * optional Side and an optional inner exception to LolaException, so it differs from its parent
 * only in type, which callers can catch on its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaInfoException : LolaException
    {
        public LolaInfoException()
        {
        }
        public LolaInfoException(string message) : base(message)
        {
        }
        public LolaInfoException(Side side, string message) : base(side, message)
        {
        }
        public LolaInfoException(string message, Exception inner) : base(message, inner)
        {
        }
        public LolaInfoException(Side side, string message, Exception inner) : base(side, message, inner)
        {
        }
        protected LolaInfoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
