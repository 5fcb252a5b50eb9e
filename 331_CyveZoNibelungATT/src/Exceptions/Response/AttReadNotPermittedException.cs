/*
 * Typed exception for an ATT ReadNotPermitted error reply, carrying the failed request's opcode
 * and the attribute handle.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttReadNotPermittedException : AttErrorResponseException
    {
        public AttReadNotPermittedException()
        {
        }

        public AttReadNotPermittedException(string message) : base(message)
        {
        }

        public AttReadNotPermittedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttReadNotPermittedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Fixes the code to ReadNotPermitted; without this constructor, ErrorCode stays NoError
        /// and the handles stay unset.
        /// </summary>
        public AttReadNotPermittedException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.ReadNotPermitted)
        {
        }
    }
}
