/*
 * Message-only SmpException subtype. It is not part of the SmpErrorResponseException family, so it
 * carries no error code, and a catch for RepeatedAttemptsException will not receive it.
 */
using System;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpRepeatedAttemptsException : SmpException
    {
        public SmpRepeatedAttemptsException()
        {
        }

        public SmpRepeatedAttemptsException(string message) : base(message)
        {
        }

        public SmpRepeatedAttemptsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpRepeatedAttemptsException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
