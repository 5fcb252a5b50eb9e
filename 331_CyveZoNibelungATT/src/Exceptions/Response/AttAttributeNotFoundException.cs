/*
 * Signals an ATT AttributeNotFound error reply as a typed exception derived from
 * AttErrorResponseException, adding no state of its own.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttAttributeNotFoundException : AttErrorResponseException
    {
        public AttAttributeNotFoundException()
        {
        }

        public AttAttributeNotFoundException(string message) : base(message)
        {
        }

        public AttAttributeNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttAttributeNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Pins ErrorCode to AttributeNotFound, and the base takes Message from AttErrorCodeMapper;
        /// the other constructors leave ErrorCode at NoError.
        /// </summary>
        public AttAttributeNotFoundException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.AttributeNotFound)
        {
        }
    }
}
