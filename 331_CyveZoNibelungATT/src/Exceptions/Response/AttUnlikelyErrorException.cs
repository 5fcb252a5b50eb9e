/*
 * Typed exception for the ATT UnlikelyError reply, a subtype of AttErrorResponseException with no
 * extra members.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttUnlikelyErrorException : AttErrorResponseException
    {
        public AttUnlikelyErrorException()
        {
        }

        public AttUnlikelyErrorException(string message) : base(message)
        {
        }

        public AttUnlikelyErrorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttUnlikelyErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Supplies UnlikelyError as the code; ErrorMessage ends in "(0x0E)" because of the
        /// two-digit hex formatting.
        /// </summary>
        public AttUnlikelyErrorException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.UnlikelyError)
        {
        }
    }
}
