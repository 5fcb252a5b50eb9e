/*
 * Typed exception for an SMP response carrying DHKeyCheckFailed. The base class stores the opcode,
 * code and connection handle and handles serialization, so this class only chooses the code.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class DHKeyCheckFailedException : SmpErrorResponseException
    {
        /// <summary>
        /// Leaves OpCode, ErrorCode and ConnectionHandle unset; use the opcode overload when these
        /// must be reported.
        /// </summary>
        public DHKeyCheckFailedException()
        {
        }

        public DHKeyCheckFailedException(string message) : base(message)
        {
        }

        public DHKeyCheckFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DHKeyCheckFailedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public DHKeyCheckFailedException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.DHKeyCheckFailed)
        {
        }
    }
}
