/*
 * Reports more than one wireless unit as a NoahLINKWirelessException subtype with no extra state;
 * catch clauses must use the type name as spelled here.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class MultipleNoahLINKWiressException : NoahLINKWirelessException
    {
        public MultipleNoahLINKWiressException()
        {
        }

        public MultipleNoahLINKWiressException(string message)
            : base(message)
        {
        }

        public MultipleNoahLINKWiressException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected MultipleNoahLINKWiressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
