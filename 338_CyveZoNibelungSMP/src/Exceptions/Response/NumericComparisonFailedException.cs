/*
 * Typed form of an SMP error response reporting NumericComparisonFailed. Instances made through
 * the opcode constructor carry the opcode, code and connection handle, which survive serialization
 * through the base class.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class NumericComparisonFailedException : SmpErrorResponseException
    {
        public NumericComparisonFailedException()
        {
        }

        public NumericComparisonFailedException(string message) : base(message)
        {
        }

        public NumericComparisonFailedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Needed for deserialization; the base constructor reads the three values back under the
        /// keys its GetObjectData writes.
        /// </summary>
        protected NumericComparisonFailedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public NumericComparisonFailedException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.NumericComparisonFailed)
        {
        }
    }
}
