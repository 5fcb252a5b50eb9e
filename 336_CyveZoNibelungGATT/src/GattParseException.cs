using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Exception used to signal that some GATT domain parsing failed
    /// (like profile discovery, services, characteristics, descriptors, etc)
    /// </summary>
    [Serializable]
    public class GattParseException : GattException
    {
        /// <inheritdoc cref="Exception()" />
        public GattParseException()
        {
        }
        /// <inheritdoc cref="Exception(string)" />
        public GattParseException(string message) : base(message)
        {
        }
        /// <inheritdoc cref="Exception(string, Exception)" />
        public GattParseException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Create a formatted GattException message
        /// </summary>
        /// <param name="format">Format string as specified by <see cref="string.Format(string,object[])"/></param>
        /// <param name="args"></param>
        public GattParseException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }
        /// <inheritdoc cref="Exception(SerializationInfo, StreamingContext)" />
        protected GattParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
