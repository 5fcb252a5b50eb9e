/*
 * Signals that more than one matching device was found when at most one was allowed, and
 * FindDevicePaths throws it. It derives from NoahLinkDetectionException, like the none-found case.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Device
{
    [Serializable]
    public class MoreThanOneNoahLINKWirelessException : NoahLinkDetectionException
    {
        public MoreThanOneNoahLINKWirelessException()
        {
        }

        public MoreThanOneNoahLINKWirelessException(string message)
            : base(message)
        {
        }

        public MoreThanOneNoahLINKWirelessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected MoreThanOneNoahLINKWirelessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
