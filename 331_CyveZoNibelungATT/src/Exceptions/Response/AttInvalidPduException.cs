/*
 * Typed exception for an ATT InvalidPDU error reply, the same code that AttErrorResponseInvalidPdu
 * packs into outgoing error responses.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInvalidPduException : AttErrorResponseException
    {
        public AttInvalidPduException()
        {
        }

        public AttInvalidPduException(string message) : base(message)
        {
        }

        public AttInvalidPduException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInvalidPduException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Fixes ErrorCode to InvalidPDU and keeps the opcode and handles for ToString and
        /// serialization.
        /// </summary>
        public AttInvalidPduException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InvalidPDU)
        {
        }
    }
}
