using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.GATT
{
    /// <summary>
    /// Exception used whenever GATT operations could not find what they searched for, thus failing for some reason
    /// </summary>
    [Serializable]
    public class GattNotFoundException : GattException
    {
        /// <inheritdoc cref="Exception()" />
        public GattNotFoundException()
        {
        }
        /// <inheritdoc cref="Exception(string)" />
        public GattNotFoundException(string message) : base(message)
        {
        }
        /// <inheritdoc cref="Exception(string, Exception)" />
        public GattNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Create a formatted GattNotFoundException message. <para/>
        /// </summary>
        /// <param name="format">Format string as specified by <see cref="string.Format(string,object[])"/></param>
        /// <param name="args"></param>
        public GattNotFoundException(string format, params object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }
        /// <inheritdoc cref="Exception(SerializationInfo, StreamingContext)" />
        protected GattNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
