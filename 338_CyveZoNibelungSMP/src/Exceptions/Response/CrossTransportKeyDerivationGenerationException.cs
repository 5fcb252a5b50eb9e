/*
 * Wraps an SMP error response whose reason is CrossTransportKeyDerivationGeneration, so callers
 * can catch this case by type instead of checking ErrorCode on the base exception.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP.Exceptions.Response
{
    [Serializable]
    public class CrossTransportKeyDerivationGenerationException : SmpErrorResponseException
    {
        public CrossTransportKeyDerivationGenerationException()
        {
        }

        public CrossTransportKeyDerivationGenerationException(string message) : base(message)
        {
        }

        public CrossTransportKeyDerivationGenerationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CrossTransportKeyDerivationGenerationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Passing the fixed code here makes Message the mapper's text for that code and makes
        /// ToString report the code with its hex value.
        /// </summary>
        public CrossTransportKeyDerivationGenerationException(SmpOpcode opCode, ConnectionHandle connectionHandle) :
            base(opCode, connectionHandle, SmpErrorCode.CrossTransportKeyDerivationGeneration)
        {
        }
    }
}
