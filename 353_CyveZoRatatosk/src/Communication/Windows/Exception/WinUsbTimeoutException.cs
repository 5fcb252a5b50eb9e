/*
 * Timeout exception for WinUSB, derived from DeviceTimeoutException, so callers catching
 * DeviceTimeoutException or DeviceException also receive it.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication.Windows.Exception
{
	[Serializable]
    public class WinUsbTimeoutException : DeviceTimeoutException
    {
        public WinUsbTimeoutException()
        {
        }

        public WinUsbTimeoutException(string message)
            : base(message)
        {
        }

        public WinUsbTimeoutException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The message comes from ExceptionHelpers.SafeStringFormat; passing a string and an
        /// Exception selects the inner-exception constructor rather than this one.
        /// </summary>
        public WinUsbTimeoutException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        #region Serialization Support

        protected WinUsbTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
