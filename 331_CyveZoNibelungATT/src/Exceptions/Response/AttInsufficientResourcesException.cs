/*
 * Exception for an ATT InsufficientResources error reply, built on AttErrorResponseException
 * without extra state.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInsufficientResourcesException : AttErrorResponseException
    {
        public AttInsufficientResourcesException()
        {
        }

        public AttInsufficientResourcesException(string message) : base(message)
        {
        }

        public AttInsufficientResourcesException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInsufficientResourcesException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// Sets ErrorCode to InsufficientResources. The message-only constructors leave the opcode,
        /// code and handles unset, so ErrorMessage is then built for NoError.
        /// </summary>
        public AttInsufficientResourcesException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InsufficientResources)
        {
        }
    }
}
