/*
 * Typed exception for the InsufficientEncryptionKeySize ATT error reply, separate from the plain
 * InsufficientEncryption case; it inherits every property.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInsufficientEncryptionKeySizeException : AttErrorResponseException
    {

        public AttInsufficientEncryptionKeySizeException()
        {
        }

        public AttInsufficientEncryptionKeySizeException(string message) : base(message)
        {
        }

        public AttInsufficientEncryptionKeySizeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInsufficientEncryptionKeySizeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Binds the error code to InsufficientEncryptionKeySize and hands the opcode and handles
        /// to the base, whose message comes from AttErrorCodeMapper.
        /// </summary>
        public AttInsufficientEncryptionKeySizeException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InsufficientEncryptionKeySize)
        {
        }
    }
}
