/*
 * Signals that no connection exists. It derives directly from System.Exception rather than
 * CommunicationException, so handlers that catch the communication family do not catch it, and it
 * carries no Side.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    public class NotConnectedException : System.Exception
    {
        public NotConnectedException()
        {
        }

        public NotConnectedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Formats with SafeStringFormat before calling the Exception constructor.
        /// </summary>
        public NotConnectedException(string format, params object[] args)
            : base(format.SafeStringFormat(args))
        {
        }

        public NotConnectedException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
