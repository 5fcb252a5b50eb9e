/*
 * Device exception for HID failures, with the standard exception constructors plus one that builds
 * its message from a format string and arguments.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device.HID
{
    [Serializable]
    public class HidDeviceException : DeviceException
    {
        public HidDeviceException()
        {
        }

        public HidDeviceException(string message)
            : base(message)
        {
        }

        public HidDeviceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Formatting goes through ExceptionHelpers.SafeStringFormat, and HidDevice uses this
        /// overload to embed the Win32 error message.
        /// </summary>
        public HidDeviceException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        protected HidDeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
