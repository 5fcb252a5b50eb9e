/*
 * Typed exception for an ATT AttributeTooLong error reply; every field lives in
 * AttErrorResponseException.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttAttributeTooLongException : AttErrorResponseException
    {
        public AttAttributeTooLongException()
        {
        }

        public AttAttributeTooLongException(string message) : base(message)
        {
        }

        public AttAttributeTooLongException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttAttributeTooLongException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Fixes ErrorCode to AttributeTooLong and records the opcode and both handles; the
        /// message-only constructors leave OpCode and ErrorCode at their zero values.
        /// </summary>
        public AttAttributeTooLongException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.AttributeTooLong)
        {
        }
    }
}
