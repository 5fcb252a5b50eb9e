/*
 * Signals that detection found no matching device, and FindExactlyOneDevice throws it when the
 * search returns zero paths. As a NoahLinkDetectionException, it can be caught together with the
 * other detection failure.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Device
{
    [Serializable]
    public class DidNotFindNoNoahLINKWirelessException : NoahLinkDetectionException
    {
        public DidNotFindNoNoahLINKWirelessException()
        {
        }

        public DidNotFindNoNoahLINKWirelessException(string message)
            : base(message)
        {
        }

        public DidNotFindNoNoahLINKWirelessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DidNotFindNoNoahLINKWirelessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
