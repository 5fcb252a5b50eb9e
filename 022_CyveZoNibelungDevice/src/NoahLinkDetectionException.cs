/*
 * Common base for the device-detection failures, so one catch covers both the none-found and the
 * more-than-one cases. The protected constructor lets this serializable type be rebuilt from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Device
{
    [Serializable]
    public class NoahLinkDetectionException : Exception
    {
        public NoahLinkDetectionException()
        {
        }

        public NoahLinkDetectionException(string message)
            : base(message)
        {
        }

        public NoahLinkDetectionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected NoahLinkDetectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
