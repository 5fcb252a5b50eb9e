using System;
using System.Linq;
using Nibelung.CPD.Device;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using IBleDevice = CyveZo.XPlatform.Ble.Contracts.IBleDevice;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    /// <summary>
    /// Resolves an advertising device against the primed device identities (their IRKs) through
    /// the dongle's security manager. Without primed identities it resolves nothing.
    /// </summary>
    internal class CpdHostDeviceResolver : IHostDeviceResolver
    {
        private readonly DeviceIdentity[] _deviceIdentities;

        public CpdHostDeviceResolver(byte[][] deviceIdentityBlobs)
        {
            _deviceIdentities = deviceIdentityBlobs?.Select(blob => new DeviceIdentity(blob)).ToArray() ?? Array.Empty<DeviceIdentity>();
        }

        public bool CanResolveDevices => _deviceIdentities.Length > 0;

        public BleDeviceIdentity ResolveDeviceIdentity(IBleDevice bleDevice, bool forgetIdentity)
        {
            if (!(bleDevice is CpdBleDevice cpdBleDevice) || !CanResolveDevices)
            {
                return null;
            }

            var securityManager = cpdBleDevice.NibelungBleDevice.SecurityManager;
            var index = securityManager.ResolveDeviceIdentity(_deviceIdentities);
            if (index < 0)
            {
                return null;
            }

            if (forgetIdentity)
            {
                securityManager.ClearIdentity();
            }

            return new BleDeviceIdentity(_deviceIdentities[index].ToBlob());
        }
    }
}
