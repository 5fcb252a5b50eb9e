/*
 * Represents an SMP error response carrying the AuthenticationRequirements code. Only the
 * opcode-and-handle constructor records that code; the other constructors pass a message or
 * serialized data to the base and leave the code fields at their defaults.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class AuthenticationRequirementsException : SmpErrorResponseException
    {
        public AuthenticationRequirementsException()
        {
        }

        public AuthenticationRequirementsException(string message) : base(message)
        {
        }

        public AuthenticationRequirementsException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AuthenticationRequirementsException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Message becomes the mapper's text for AuthenticationRequirements, and the opCode and
        /// handle are stored on the base.
        /// </summary>
        public AuthenticationRequirementsException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.AuthenticationRequirements)
        {
        }
    }
}
