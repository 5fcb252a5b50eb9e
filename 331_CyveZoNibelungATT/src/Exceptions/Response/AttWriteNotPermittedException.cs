/*
 * Typed exception for an ATT WriteNotPermitted error reply, inheriting all state and serialization
 * from AttErrorResponseException.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttWriteNotPermittedException : AttErrorResponseException
    {
        public AttWriteNotPermittedException()
        {
        }

        public AttWriteNotPermittedException(string message) : base(message)
        {
        }

        public AttWriteNotPermittedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttWriteNotPermittedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Fixes ErrorCode to WriteNotPermitted; the base derives Message from AttErrorCodeMapper
        /// for that code.
        /// </summary>
        public AttWriteNotPermittedException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.WriteNotPermitted)
        {
        }
    }
}
