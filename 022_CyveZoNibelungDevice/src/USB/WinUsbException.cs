using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device.USB
{
    /// <inheritdoc />
    /// <summary>
    /// WinUsb exception class
    /// </summary>
    [Serializable]
    public class WinUsbException : DeviceException
    {
        #region Constructors

        /// <inheritdoc />
        public WinUsbException()
        {
        }

        /// <inheritdoc />
        public WinUsbException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public WinUsbException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        public WinUsbException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <inheritdoc />
        protected WinUsbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
