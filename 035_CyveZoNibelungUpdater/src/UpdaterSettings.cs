/*
 * Two-second USB read and write pipe timeouts, passed to StandardUsbDevice by both BLE
 * controllers.
 */
using System;

namespace CyveZo.Nibelung.Updater
{
	internal static class UpdaterSettings
	{
		public static readonly TimeSpan UsbReadPipeTimeout = TimeSpan.FromMilliseconds(2000);
		public static readonly TimeSpan UsbWritePipeTimeout = TimeSpan.FromMilliseconds(2000);
	}
}
