using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    public class MissingFirmwareEntryPointException : InvalidOperationException
    {
        public MissingFirmwareEntryPointException() { }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MissingFirmwareEntryPointException"/> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object
        /// data.</param>
        /// <param name="context">The contextual information about the source or
        /// destination.</param>
        protected MissingFirmwareEntryPointException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public MissingFirmwareEntryPointException(string message)
            : base(message) { }

        public MissingFirmwareEntryPointException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
