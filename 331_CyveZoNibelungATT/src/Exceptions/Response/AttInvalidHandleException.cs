/*
 * Typed exception for an ATT InvalidHandle error reply; its AttributeHandle property records the
 * handle given at construction.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInvalidHandleException : AttErrorResponseException
    {
        public AttInvalidHandleException()
        {
        }

        public AttInvalidHandleException(string message) : base(message)
        {
        }

        public AttInvalidHandleException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInvalidHandleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Passes InvalidHandle as the code; ErrorMessage then ends in "(0x01)" because the byte
        /// enum formats as two hex digits.
        /// </summary>
        public AttInvalidHandleException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InvalidHandle)
        {
        }
    }
}
