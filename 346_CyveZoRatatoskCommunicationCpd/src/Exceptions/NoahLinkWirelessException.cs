/*
 * A sealed exception derived from CpdException, so handlers that catch CpdException also catch it;
 * each constructor forwards to the matching base one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Cpd.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class NoahLinkWirelessException : CpdException
    {
        public NoahLinkWirelessException()
        {
        }

        public NoahLinkWirelessException(string message)
            : base(message)
        {
        }

        public NoahLinkWirelessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Private because the class is sealed; runtime serialization can still call it when
        /// deserializing.
        /// </summary>
        private NoahLinkWirelessException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
