/*
 * Represents an SMP error response with the OobNotAvailable reason. All state lives in the base
 * class, and this type only fixes which code the opcode constructor records.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class OobNotAvailableException : SmpErrorResponseException
    {
        public OobNotAvailableException()
        {
        }

        public OobNotAvailableException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the given exception as the cause, while the opcode, code and handle stay at their
        /// defaults.
        /// </summary>
        public OobNotAvailableException(string message, Exception inner) : base(message, inner)
        {
        }

        protected OobNotAvailableException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public OobNotAvailableException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.OobNotAvailable)
        {
        }
    }
}
