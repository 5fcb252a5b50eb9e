/*
 * Abstract serializable base for the device exceptions, so one catch of DeviceException covers the
 * buffered, timeout and WinUSB types derived from it.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Windows.Exception
{
	[Serializable]
    public abstract class DeviceException : System.Exception
    {
		protected DeviceException()
		{
		}

		protected DeviceException(string message)
			: base(message)
		{
		}

		protected DeviceException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        #region Serialization Support

        /// <summary>
        /// Protected so derived serializable exceptions can chain their own serialization
        /// constructors to it.
        /// </summary>
        protected DeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
