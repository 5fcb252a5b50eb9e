using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Core.Device
{
    /// <summary>
    /// A device read or write did not finish in time. A handler for this type also catches the
    /// timeouts of the concrete devices.
    /// </summary>
    [Serializable]
    public class DeviceTimeoutException : DeviceException
    {
        public DeviceTimeoutException()
        {
        }

        public DeviceTimeoutException(string message)
            : base(message)
        {
        }

        public DeviceTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DeviceTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
