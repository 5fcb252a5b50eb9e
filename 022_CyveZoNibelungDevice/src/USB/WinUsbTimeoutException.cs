using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device.USB
{
    /// <inheritdoc />
    [Serializable]
    public class WinUsbTimeoutException : DeviceTimeoutException
    {
        #region Constructors
        
        /// <inheritdoc />
        public WinUsbTimeoutException()
            : base()
        {
        }

        /// <inheritdoc />
        public WinUsbTimeoutException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public WinUsbTimeoutException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        public WinUsbTimeoutException(string format, params object[] args) 
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        /// <inheritdoc />
        protected WinUsbTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
