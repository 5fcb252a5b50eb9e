/*
 * Reports that no wireless unit was found, as a NoahLINKWirelessException subtype that adds no
 * state of its own.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class NoNoahLINKWirelessFoundException : NoahLINKWirelessException
    {
        public NoNoahLINKWirelessFoundException()
        { }

        public NoNoahLINKWirelessFoundException(string message) : base(message)
        { }

        public NoNoahLINKWirelessFoundException(string message, Exception inner) : base(message, inner)
        { }

        protected NoNoahLINKWirelessFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
