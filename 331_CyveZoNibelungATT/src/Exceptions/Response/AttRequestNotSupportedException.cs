/*
 * Exception for an ATT RequestNotSupported error reply, the same code that
 * AttErrorResponseRequestNotSupported packs when this side rejects a request.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttRequestNotSupportedException : AttErrorResponseException
    {
        public AttRequestNotSupportedException()
        {
        }

        public AttRequestNotSupportedException(string message) : base(message)
        {
        }

        public AttRequestNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttRequestNotSupportedException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// Pins ErrorCode to RequestNotSupported, so OpCode then names the request that the peer
        /// refused.
        /// </summary>
        public AttRequestNotSupportedException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.RequestNotSupported)
        {
        }
    }
}
