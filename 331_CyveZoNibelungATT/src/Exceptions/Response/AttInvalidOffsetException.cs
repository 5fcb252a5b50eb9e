/*
 * Exception for an ATT InvalidOffset error reply, inheriting its opcode, code and handle
 * properties from AttErrorResponseException.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInvalidOffsetException : AttErrorResponseException
    {
        public AttInvalidOffsetException()
        {
        }

        public AttInvalidOffsetException(string message) : base(message)
        {
        }

        public AttInvalidOffsetException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInvalidOffsetException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Uses InvalidOffset as the fixed code; the string-only constructors set Message but no
        /// code, leaving NoError.
        /// </summary>
        public AttInvalidOffsetException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InvalidOffset)
        {
        }
    }
}
