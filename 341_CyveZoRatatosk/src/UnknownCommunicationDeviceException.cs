/*
 * Defines an ArgumentException subtype with the usual constructors. The format-and-args
 * constructor builds its message through Helpers.ExceptionHelpers.SafeStringFormat.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// This attribute, together with the protected SerializationInfo constructor, lets runtime
    /// serialization rebuild the exception. Handlers catching ArgumentException still receive it.
    /// </summary>
    [Serializable]
    public class UnknownCommunicationDeviceException : ArgumentException
    {
        /// <inheritdoc />
        public UnknownCommunicationDeviceException()
        {
        }

        /// <inheritdoc />
        public UnknownCommunicationDeviceException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public UnknownCommunicationDeviceException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <inheritdoc />
        public UnknownCommunicationDeviceException(string format, params object[] args) 
            : base(Helpers.ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <inheritdoc />
        protected UnknownCommunicationDeviceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
