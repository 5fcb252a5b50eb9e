/*
 * Exception for an SMP response whose reason is PairingInProgress. Only the opcode-and-handle
 * constructor ties the instance to that code; the remaining constructors pass text or serialized
 * data to the base.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class PairingInProgressException : SmpErrorResponseException
    {
        public PairingInProgressException()
        {
        }

        public PairingInProgressException(string message) : base(message)
        {
        }

        public PairingInProgressException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PairingInProgressException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Message is taken from the mapper's text for PairingInProgress at the moment of
        /// construction.
        /// </summary>
        public PairingInProgressException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.PairingInProgress)
        {
        }
    }
}
