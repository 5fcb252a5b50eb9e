/*
 * Signals that an AirLink device gave no usable reply, such as an empty read or an unrecognized
 * reboot status. Because it derives from AirLinkException, handlers for that type catch it too.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.NoahLink
{
    [Serializable]
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Library exposes this for use by library consumer")]
    public class AirLinkTimeoutException : AirLinkException
    {
        public AirLinkTimeoutException()
        {
        }
        public AirLinkTimeoutException(string message) : base(message)
        {
        }
        public AirLinkTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The message is built by SafeStringFormat from format and args.
        /// </summary>
        public AirLinkTimeoutException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected AirLinkTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
