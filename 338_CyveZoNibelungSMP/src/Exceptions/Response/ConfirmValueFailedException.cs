/*
 * Exception for a ConfirmValueFailed response from the peer. It differs from
 * SmpConfirmValueFailedException, which derives straight from SmpException and carries no opcode,
 * code or handle.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class ConfirmValueFailedException : SmpErrorResponseException
    {
        public ConfirmValueFailedException()
        {
        }

        public ConfirmValueFailedException(string message) : base(message)
        {
        }

        public ConfirmValueFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ConfirmValueFailedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// This is the only constructor that sets ErrorCode; any other one leaves it at the enum's
        /// default rather than ConfirmValueFailed.
        /// </summary>
        public ConfirmValueFailedException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.ConfirmValueFailed)
        {
        }
    }
}
