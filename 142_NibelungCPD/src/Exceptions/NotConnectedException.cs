/*
 * Signals an operation that needs a connection; as a stateless CPDException subtype it can be
 * caught on its own or with all library errors.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class NotConnectedException : CPDException
    {
        public NotConnectedException()
        {
        }

        public NotConnectedException(string message) : base(message)
        {
        }

        public NotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
