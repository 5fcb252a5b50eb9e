/*
 * An UpdaterException subtype with the usual constructor set; its format overload builds the
 * message through ExceptionHelpers.SafeStringFormat.
 */
using System;
using System.Runtime.Serialization;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Updater
{
	[Serializable]
	public class PnpBootloaderDeviceUnavailableException : UpdaterException
	{
		public PnpBootloaderDeviceUnavailableException()
		{ }

		public PnpBootloaderDeviceUnavailableException(string message)
			: base(message)
		{ }

		public PnpBootloaderDeviceUnavailableException(string message, Exception inner)
			: base(message, inner)
		{ }

		public PnpBootloaderDeviceUnavailableException(string format, params object[] args)
			: base(ExceptionHelpers.SafeStringFormat(format, args))
		{ }

		/// <summary>
		/// Lets a serialized instance of this [Serializable] exception be restored.
		/// </summary>
		protected PnpBootloaderDeviceUnavailableException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
