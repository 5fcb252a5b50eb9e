/*
 * Carries an ATT InsufficientEncryption error reply, distinct from the key-size error, as an
 * AttErrorResponseException subtype with no added members.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInsufficientEncryptionException : AttErrorResponseException
    {
        public AttInsufficientEncryptionException()
        {
        }

        public AttInsufficientEncryptionException(string message) : base(message)
        {
        }

        public AttInsufficientEncryptionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInsufficientEncryptionException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// ErrorCode becomes InsufficientEncryption only through this constructor; the string
        /// constructors keep the default NoError.
        /// </summary>
        public AttInsufficientEncryptionException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InsufficientEncryption)
        {
        }
    }
}
