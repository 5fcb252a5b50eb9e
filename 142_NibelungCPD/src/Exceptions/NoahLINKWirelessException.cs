/*
 * Common base for the wireless-unit exceptions (not found, multiple, incompatible), so one catch
 * covers all of them.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class NoahLINKWirelessException : CPDException
    {
        public NoahLINKWirelessException()
        {
        }

        public NoahLINKWirelessException(string message) : base(message)
        {
        }

        public NoahLINKWirelessException(string message, Exception inner) : base(message, inner)
        {
        }

        protected NoahLINKWirelessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
