/*
 * Defines a serializable exception type derived from RatatoskException, whose constructors pass a
 * message, an inner exception, or a format string with arguments to the base constructors.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FirmwareException : RatatoskException
    {
        public FirmwareException()
        {
        }

        public FirmwareException(string message)
            : base(message)
        {
        }

        public FirmwareException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Format and arguments go through ExceptionHelpers.SafeStringFormat first, so the base
        /// gets one finished message string.
        /// </summary>
        public FirmwareException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public FirmwareException(Exception ex, string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        {
        }

        /// <summary>
        /// Serialization constructor for the Serializable attribute, restoring state through the
        /// base class.
        /// </summary>
        protected FirmwareException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
