/*
 * Base for device identity errors, from which IdentityVersionException derives; it adds no fields,
 * so serialization passes straight through to CPDException.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class InvalidDeviceIdentityException : CPDException
    {
        public InvalidDeviceIdentityException()
        {
        }

        public InvalidDeviceIdentityException(string message)
            : base(message)
        {
        }

        public InvalidDeviceIdentityException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InvalidDeviceIdentityException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
