/*
 * SmpException subtype holding only a message and an optional inner exception; the protected
 * constructor lets it be rebuilt from SerializationInfo.
 */
using System;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpEccKeyException : SmpException
    {

        public SmpEccKeyException()
        {
        }

        public SmpEccKeyException(string message) : base(message)
        {
        }

        public SmpEccKeyException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpEccKeyException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
