/*
 * Exception for an ATT PrepareQueueFull error reply, the code tied to queued prepare writes such
 * as those built by PackPrepareWriteRequest.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttPrepareQueueFullException : AttErrorResponseException
    {
        public AttPrepareQueueFullException()
        {
        }

        public AttPrepareQueueFullException(string message) : base(message)
        {
        }
        
        public AttPrepareQueueFullException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttPrepareQueueFullException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Sets ErrorCode to PrepareQueueFull; the base builds Message from the mapper's text for
        /// that code.
        /// </summary>
        public AttPrepareQueueFullException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.PrepareQueueFull)
        {
        }
    }
}
