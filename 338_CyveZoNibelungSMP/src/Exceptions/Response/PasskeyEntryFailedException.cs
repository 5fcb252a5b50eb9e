/*
 * SMP error-response exception for PasskeyEntryFailed. Like its siblings, it adds no state and
 * relies on the base class for the opcode, code, handle, message lookup and serialization.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class PasskeyEntryFailedException : SmpErrorResponseException
    {
        public PasskeyEntryFailedException()
        {
        }

        public PasskeyEntryFailedException(string message) : base(message)
        {
        }

        public PasskeyEntryFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PasskeyEntryFailedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// The message comes from the map entry for PasskeyEntryFailed, so an entry changed through
        /// AddErrorCode changes the text of later instances.
        /// </summary>
        public PasskeyEntryFailedException(SmpOpcode opCode, ConnectionHandle connectionHandle) : base(opCode,
            connectionHandle, SmpErrorCode.PasskeyEntryFailed)
        {
        }
    }
}
