/*
 * Subtype of NoahLINKWirelessException for an incompatible unit, with no extra state; a catch of
 * NoahLINKWirelessException receives it along with the not-found and multiple-unit cases.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class IncompatibleNoahLINKWirelessException : NoahLINKWirelessException
    {
        public IncompatibleNoahLINKWirelessException()
        {
        }

        public IncompatibleNoahLINKWirelessException(string message)
            : base(message)
        {
        }

        public IncompatibleNoahLINKWirelessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected IncompatibleNoahLINKWirelessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
