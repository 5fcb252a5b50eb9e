/*
 * Message-only SmpException subtype; unlike ConfirmValueFailedException in the Response namespace,
 * it holds no opcode, error code or connection handle.
 */
using System;

namespace CyveZo.Nibelung.SMP.Exceptions
{
    [Serializable]
    public class SmpConfirmValueFailedException : SmpException
    {
        public SmpConfirmValueFailedException()
        {

        }

        public SmpConfirmValueFailedException(string message) : base(message)
        {
        }

        public SmpConfirmValueFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SmpConfirmValueFailedException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }    
}
