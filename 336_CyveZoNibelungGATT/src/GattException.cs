using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Exception used whenever GATT operations fail for some reason
    /// </summary>
    [Serializable]
    public class GattException : Exception
    {
        /// <inheritdoc cref="Exception()" />
        public GattException()
        {
        }
        /// <inheritdoc cref="Exception(string)" />
        public GattException(string message) : base(message)
        {
        }
        /// <inheritdoc cref="Exception(string, Exception)" />
        public GattException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Create a formatted GattException message. <para/>
        /// </summary>
        /// <param name="format">Format string as specified by <see cref="string.Format(string,object[])"/></param>
        /// <param name="args"></param>
        public GattException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }
        /// <inheritdoc cref="Exception(SerializationInfo, StreamingContext)" />
        protected GattException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
