/*
 * Exception for an SMP response with the EncryptionKeySize reason. As in its siblings, the error
 * code is bound by the opcode-and-connection-handle constructor and not by the message-only ones.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class EncryptionKeySizeException : SmpErrorResponseException
    {
        public EncryptionKeySizeException()
        {
        }

        /// <summary>
        /// The given message replaces the mapper text, and the code fields keep their defaults.
        /// </summary>
        public EncryptionKeySizeException(string message) : base(message)
        {
        }

        public EncryptionKeySizeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected EncryptionKeySizeException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public EncryptionKeySizeException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.EncryptionKeySize)
        {
        }
    }
}
