/*
 * An SMP error-response exception tied to CommandNotSupported; the code is fixed inside the class,
 * so callers supply only the opcode and connection handle.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class CommandNotSupportedException : SmpErrorResponseException
    {
        public CommandNotSupportedException()
        {
        }

        public CommandNotSupportedException(string message) : base(message)
        {
        }

        public CommandNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Adds no fields, so the base class restores the opcode, error code and handle from the
        /// same serialized keys.
        /// </summary>
        protected CommandNotSupportedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public CommandNotSupportedException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.CommandNotSupported)
        {
        }
    }
}
