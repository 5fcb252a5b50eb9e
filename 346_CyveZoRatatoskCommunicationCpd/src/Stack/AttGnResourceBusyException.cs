/*
 * Defines the ATT error-response exception for a request refused because a resource is busy. It
 * derives from AttErrorResponseException and has the standard constructors plus one built from the
 * opcode and the attribute and connection handles.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    [Serializable]
    public class AttGnResourceBusyException : AttErrorResponseException
    {
        /// <summary>
        /// The parameterless, message and inner-exception constructors forward to the base
        /// unchanged and record no request details.
        /// </summary>
        public AttGnResourceBusyException()
        {
        }

        public AttGnResourceBusyException(string message) : base(message)
        {
        }

        public AttGnResourceBusyException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttGnResourceBusyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only this constructor passes ResourceBusy to the base; the others carry no
        /// error code.
        /// </summary>
        public AttGnResourceBusyException(RequestCommandOpcode opCode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle)
            : base(opCode, attributeHandle, connectionHandle, AttErrorCode.ResourceBusy)
        {
        }
    }
}
