/*
 * Carries an SMP InvalidParameters response from the peer as a typed exception. The message comes
 * from the shared code-to-text map unless one of the string constructors supplies its own.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class InvalidParametersException : SmpErrorResponseException
    {
        public InvalidParametersException()
        {
        }

        public InvalidParametersException(string message) : base(message)
        {
        }

        public InvalidParametersException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidParametersException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// If the map entry for InvalidParameters has been removed, Message falls back to the
        /// "Unknown SMP Error" format with the code.
        /// </summary>
        public InvalidParametersException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.InvalidParameters)
        {
        }
    }
}
