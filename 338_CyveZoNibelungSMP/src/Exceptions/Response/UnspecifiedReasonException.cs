/*
 * Exception for an SMP error response whose reason is UnspecifiedReason. It adds nothing beyond
 * choosing that code, so the opcode, handle, message and serialization all come from the base
 * class.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class UnspecifiedReasonException : SmpErrorResponseException
    {
        public UnspecifiedReasonException()
        {
        }

        public UnspecifiedReasonException(string message) : base(message)
        {
        }

        public UnspecifiedReasonException(string message, Exception inner) : base(message, inner)
        {
        }

        protected UnspecifiedReasonException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Only this constructor fills in the opcode, the handle and the UnspecifiedReason code.
        /// </summary>
        public UnspecifiedReasonException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.UnspecifiedReason)
        {
        }
    }
}
