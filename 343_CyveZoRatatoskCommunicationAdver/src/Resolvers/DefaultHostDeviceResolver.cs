/*
 * A host device resolver with no resolution support: CanResolveDevices is false, and every
 * ResolveDeviceIdentity call throws NotSupportedException whatever its arguments.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.Resolvers
{
	using System;

	using CyveZo.XPlatform.Ble.Contracts;

	internal class DefaultHostDeviceResolver : IHostDeviceResolver
	{
		#region Public Properties

		public bool CanResolveDevices => false;

		#endregion Public Properties

		public BleDeviceIdentity ResolveDeviceIdentity(IBleDevice bleDevice, bool forgetIdentity)
		{
			throw new NotSupportedException("Device Resolution not supported");
		}
	}
}
