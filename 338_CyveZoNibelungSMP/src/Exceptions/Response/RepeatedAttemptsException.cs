/*
 * Typed exception for an SMP response with the RepeatedAttempts reason. It is unrelated by
 * inheritance to SmpRepeatedAttemptsException, which carries no response fields, so catching one
 * does not catch the other.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class RepeatedAttemptsException : SmpErrorResponseException
    {
        public RepeatedAttemptsException()
        {
        }

        public RepeatedAttemptsException(string message) : base(message)
        {
        }

        public RepeatedAttemptsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RepeatedAttemptsException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// This is the only constructor that sets ErrorCode to RepeatedAttempts together with the
        /// opcode and handle.
        /// </summary>
        public RepeatedAttemptsException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.RepeatedAttempts)
        {
        }
    }
}
