/*
 * Exception type derived from CommunicationException whose constructors pass a message, an
 * optional Side and an optional inner exception through to the base. When no message is given, it
 * supplies a default message itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class PlatformException : CommunicationException
    {
        /// <summary>
        /// With no arguments, this constructor uses the Resources.PlatformException string as the
        /// message instead of leaving it empty.
        /// </summary>
        public PlatformException() : base(Resources.PlatformException) { }

        public PlatformException(string message) : base(message) { }

        public PlatformException(Side side, string message) : base(side, message) { }

        public PlatformException(string message, Exception innerException) : base(message, innerException) { }

        public PlatformException(Side side, string message, Exception innerException) : base(side, message, innerException) { }

        protected PlatformException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
