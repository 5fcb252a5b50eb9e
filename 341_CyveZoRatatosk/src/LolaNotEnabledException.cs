/*
 * Distinct LolaException type with no added fields. Each constructor forwards to the base
 * constructor of the same shape, and the serialization constructor restores only what the base
 * stores.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaNotEnabledException : LolaException
    {
        public LolaNotEnabledException()
        {
        }
        public LolaNotEnabledException(string message) : base(message)
        {
        }
        public LolaNotEnabledException(Side side, string message) : base(side, message)
        {
        }
        public LolaNotEnabledException(string message, Exception inner) : base(message, inner)
        {
        }
        protected LolaNotEnabledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
