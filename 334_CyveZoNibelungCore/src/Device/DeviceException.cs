/*
 * Abstract base for device-layer exceptions. Its constructors are protected, so only subclasses
 * such as BufferedDeviceException can be thrown. It passes the message, inner exception and
 * serialization data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Nibelung.Core.Device
{
    [Serializable]
    public abstract class DeviceException : Exception
    {
        protected DeviceException()
        {
        }

        protected DeviceException(string message)
            : base(message)
        {
        }

        protected DeviceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected DeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
