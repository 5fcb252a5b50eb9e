/*
 * Exception type for an ATT InsufficientAuthorization error reply; all state and serialization are
 * inherited from AttErrorResponseException.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInsufficientAuthorzationException : AttErrorResponseException
    {
        public AttInsufficientAuthorzationException()
        {
        }

        public AttInsufficientAuthorzationException(string message) : base(message)
        {
        }

        public AttInsufficientAuthorzationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInsufficientAuthorzationException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }

        /// <summary>
        /// Supplies InsufficientAuthorization as the error code, so both ErrorMessage and Message
        /// come from the mapper's text for that code.
        /// </summary>
        public AttInsufficientAuthorzationException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InsufficientAuthorization)
        {
        }
    }
}
