using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.CommonStrategies
{
    public partial class BleCoyote4BootStrategy
    {
        private BleCoyote4BootStrategy(CommunicationDevice device, Platform platform, bool shouldHavePlatform) : base(device, platform, shouldHavePlatform)
        {
            bleDevice = device as IBluetoothLowEnergyDevice ?? throw new ArgumentException("Communication device must support BLE.", nameof(device));
            _bootTypesSupported = new[] { BootType.CoyoteDfu, BootType.CoyoteAppBoot };
        }
    }
}
