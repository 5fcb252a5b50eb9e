/*
 * Defines an exception type derived from CPDException with the usual constructor set, including
 * the protected constructor that rebuilds an instance from serialized data.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class AlreadyConnectedException : CPDException
    {
        public AlreadyConnectedException()
        {
        }

        public AlreadyConnectedException(string message)
            : base(message)
        {
        }

        public AlreadyConnectedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected AlreadyConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
