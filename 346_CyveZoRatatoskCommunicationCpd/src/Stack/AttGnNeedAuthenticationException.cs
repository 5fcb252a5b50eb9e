/*
 * Defines the ATT error-response exception for a request refused because authentication is needed.
 * It derives from AttErrorResponseException, so handlers that catch the base type also catch it.
 * It offers the standard exception constructors plus one that takes the details of the failed
 * request.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    [Serializable]
    public class AttGnNeedAuthenticationException : AttErrorResponseException
    {
        public AttGnNeedAuthenticationException()
        {
        }

        public AttGnNeedAuthenticationException(string message) : base(message)
        {
        }

        public AttGnNeedAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed by the [Serializable] contract to rebuild the exception from serialized data; it
        /// adds no state of its own.
        /// </summary>
        protected AttGnNeedAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The request opcode and both handles identify the failed request; only this constructor
        /// passes NeedAuthentication to the base.
        /// </summary>
        public AttGnNeedAuthenticationException(RequestCommandOpcode opCode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle)
            : base(opCode, attributeHandle, connectionHandle, AttErrorCode.NeedAuthentication)
        {
        }
    }
}
