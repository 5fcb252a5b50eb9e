using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// The exception that is thrown when the validation of received and calculated crc for
    /// the receiver data does not equal
    /// </summary>
    public class CrcVerificationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CrcVerificationException"/> class.
        /// </summary>
        public CrcVerificationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrcVerificationException"/> class.
        /// </summary>
        /// <param name="message">A text exception message</param>
        public CrcVerificationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrcVerificationException"/> class.
        /// </summary>
        /// <param name="message">A text exception message</param>
        /// <param name="inner">The inner exception</param>
        public CrcVerificationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
