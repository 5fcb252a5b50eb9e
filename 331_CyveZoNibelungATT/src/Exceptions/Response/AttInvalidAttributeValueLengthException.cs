/*
 * Signals an InvalidAttributeValueLength ATT error reply. The subclass only fixes the code; the
 * opcode, handles and serialization are handled by AttErrorResponseException.
 */
using CyveZo.Nibelung.Core.Domain;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.ATT.Exceptions.Response
{
    [Serializable]
    public class AttInvalidAttributeValueLengthException : AttErrorResponseException
    {
        public AttInvalidAttributeValueLengthException()
        {
        }

        public AttInvalidAttributeValueLengthException(string message) : base(message)
        {
        }

        public AttInvalidAttributeValueLengthException(string message, Exception inner) : base(message, inner)
        {
        }

        protected AttInvalidAttributeValueLengthException(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
        }

        /// <summary>
        /// Fixes ErrorCode to InvalidAttributeValueLength; this is the only constructor here that
        /// sets OpCode and the two handles.
        /// </summary>
        public AttInvalidAttributeValueLengthException(RequestCommandOpcode opCode, AttributeHandle attributeHandle,
            ConnectionHandle connectionHandle) : base(opCode, attributeHandle, connectionHandle,
            AttErrorCode.InvalidAttributeValueLength)
        {
        }
    }
}
