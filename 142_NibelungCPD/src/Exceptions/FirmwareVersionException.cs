/*
 * Reports a firmware version problem as a CPDException; it adds no state, and its format overload
 * formats the text before the base stores it.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using CyveZo.Nibelung.Core;

    [Serializable]
    public class FirmwareVersionException : CPDException
    {
        public FirmwareVersionException()
        {
        }

        public FirmwareVersionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Two strings bind here as a format and one argument; a single string goes to the plain
        /// message overload.
        /// </summary>
        public FirmwareVersionException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public FirmwareVersionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FirmwareVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
