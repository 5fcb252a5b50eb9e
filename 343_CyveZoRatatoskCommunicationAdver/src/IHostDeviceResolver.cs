using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// Resolves the identity of an advertising device.
    /// </summary>
    public interface IHostDeviceResolver
    {
        bool CanResolveDevices { get; }

        BleDeviceIdentity ResolveDeviceIdentity(IBleDevice bleDevice, bool forgetIdentity);
    }
}
