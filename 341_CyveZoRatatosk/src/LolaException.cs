/*
 * Root of the Lola exception family: a CommunicationException with no state of its own whose
 * constructors pass the message, an optional Side and an optional inner exception straight to the
 * base. Catching it also catches every Lola exception type derived from it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaException : CommunicationException
    {
        public LolaException()
        {
        }
        public LolaException(string message) : base(message)
        {
        }
        public LolaException(Side side, string message) : base(side, message)
        {
        }
        public LolaException(string message, Exception inner) : base(message, inner)
        {
        }
        public LolaException(Side side, string message, Exception inner) : base(side, message, inner)
        {
        }
        protected LolaException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
