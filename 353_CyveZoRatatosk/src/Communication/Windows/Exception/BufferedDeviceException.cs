/*
 * Exception for buffered-device errors, derived from DeviceException, with message,
 * inner-exception, format-and-arguments and serialization constructors.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication.Windows.Exception
{
	[Serializable]
    public class BufferedDeviceException : DeviceException
    {
        public BufferedDeviceException()
        {
        }

        public BufferedDeviceException(string message)
            : base(message)
        {
        }

        public BufferedDeviceException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// A call with one string and an Exception binds to the inner-exception constructor, not
        /// this one; here the message comes from ExceptionHelpers.SafeStringFormat.
        /// </summary>
        public BufferedDeviceException(string format, params object[] args)
            : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        #region Serialization Support

        protected BufferedDeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
