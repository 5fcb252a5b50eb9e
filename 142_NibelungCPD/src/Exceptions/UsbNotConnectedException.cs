using System;
using System.Runtime.Serialization;

namespace Nibelung.CPD.Exceptions
{
    /// <summary>
    /// Marked serializable so the exception can cross serialization boundaries; the protected
    /// serialization constructor below is what makes deserialization work.
    /// </summary>
    [Serializable]
    public class UsbNotConnectedException : CPDException
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public UsbNotConnectedException()
        {
        }

        /// <summary>
        /// Constructor which takes a message
        /// </summary>
        /// <param name="message">Reason for the exception</param>
        public UsbNotConnectedException(string message) : base(message)
        {
        }

        /// <summary>
        ///  Constructor that takes a message and an inner exception
        /// </summary>
        /// <param name="message">Reason for the exception</param>
        /// <param name="inner">Inner exception that caused this exception</param>
        public UsbNotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        protected UsbNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
