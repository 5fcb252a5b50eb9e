/*
 * Exception for an ATT UnsupportedGroupType error reply, the code linked to group-type reads like
 * those built by PackReadByGroupTypeRequest.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttUnsupportedGroupTypeException : AttErrorResponseException
    {
        public AttUnsupportedGroupTypeException()
        {
        }

        public AttUnsupportedGroupTypeException(string message) : base(message)
        {
        }

        public AttUnsupportedGroupTypeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttUnsupportedGroupTypeException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// Fixes the code to UnsupportedGroupType and records the opcode and handles; the
        /// message-only constructors leave those at their defaults.
        /// </summary>
        public AttUnsupportedGroupTypeException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.UnsupportedGroupType)
        {
        }
    }
}
