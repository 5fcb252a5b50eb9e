/*
 * Exception for WinUSB errors, derived from DeviceException, with message, inner-exception,
 * format-and-arguments and serialization constructors.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication.Windows.Exception
{
	[Serializable]
    public class WinUsbException : DeviceException
    {
        public WinUsbException()
        {
        }

        public WinUsbException(string message)
            : base(message)
        {
        }

        public WinUsbException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// The message is built by ExceptionHelpers.SafeStringFormat from format and args; a lone
        /// string argument binds to the message constructor instead.
        /// </summary>
        public WinUsbException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        #region Serialization Support

        protected WinUsbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
