/*
 * Timeout exception derived from DeviceException; WinUsbTimeoutException derives from it, so a
 * catch here covers both, and it has no format-and-arguments constructor.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Windows.Exception
{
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

		public DeviceTimeoutException(string message, System.Exception inner)
			: base(message, inner)
		{
		}

		#region Serialization Support

		protected DeviceTimeoutException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
