/*
 * Lets code catch a PairingNotSupported response from the peer by type, while a catch of
 * SmpErrorResponseException or SmpException still receives it.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class PairingNotSupportedException : SmpErrorResponseException
    {
        public PairingNotSupportedException()
        {
        }

        public PairingNotSupportedException(string message) : base(message)
        {
        }

        public PairingNotSupportedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PairingNotSupportedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Records the given opcode and handle and fixes ErrorCode at PairingNotSupported; Message
        /// is looked up from the shared map.
        /// </summary>
        public PairingNotSupportedException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.PairingNotSupported)
        {
        }
    }
}
