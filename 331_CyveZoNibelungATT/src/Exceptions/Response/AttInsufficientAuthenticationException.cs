/*
 * Represents an InsufficientAuthentication error reply from an ATT peer as its own exception type,
 * so it can be caught apart from other ATT errors.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInsufficientAuthenticationException : AttErrorResponseException
    {
        public AttInsufficientAuthenticationException()
        {
        }

        public AttInsufficientAuthenticationException(string message) : base(message)
        {
        }

        public AttInsufficientAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInsufficientAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only this constructor sets ErrorCode, to InsufficientAuthentication; serialization
        /// restores it through the base.
        /// </summary>
        public AttInsufficientAuthenticationException(RequestCommandOpcode opCode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle, AttErrorCode.InsufficientAuthentication)
        {
        }
    }
}
