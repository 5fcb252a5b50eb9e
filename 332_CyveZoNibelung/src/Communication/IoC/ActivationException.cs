/*
 * Signals that a requested type could not be resolved, as thrown by the container's
 * ThrowTypeNotFoundException, and offers the four standard exception constructors, including the
 * protected serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Communication.IoC
{
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException() : base()
        {
        }

        public ActivationException(string message) : base(message)
        {
        }

        public ActivationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ActivationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
