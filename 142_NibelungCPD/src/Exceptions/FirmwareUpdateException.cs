/*
 * Reports a firmware update failure as a CPDException, with a format overload that builds its
 * message through ExceptionHelpers.SafeStringFormat.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class FirmwareUpdateException : CPDException
    {
        public FirmwareUpdateException()
        {
        }

        public FirmwareUpdateException(string message)
            : base(message)
        {
        }

        public FirmwareUpdateException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// A string plus an Exception binds to the inner-exception overload instead, so an
        /// exception cannot be passed here as the only format argument.
        /// </summary>
        public FirmwareUpdateException(string format, params Object[] args) :
            base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected FirmwareUpdateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
