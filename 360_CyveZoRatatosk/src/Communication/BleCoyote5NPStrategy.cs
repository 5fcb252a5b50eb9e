/*
 * Exposes the register space named NP of a Coyote5 device over BLE, reusing the 16-bit Lola
 * register space logic with its own space marker.
 */
using CyveZo.Ratatosk.BLEStrategies;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.Smart, SpaceName = "NP")]
    public class BleCoyote5NPStrategy : BleLolaRegisterSpace16Strategy
    {
        private const SpaceMarker SpaceMarker = (CyveZo.Ratatosk.SpaceMarker)56;

        public BleCoyote5NPStrategy(BluetoothCommunicationDevice device, Platform platform)
            : base(device, platform, SpaceMarker)
        {
        }
    }
}
