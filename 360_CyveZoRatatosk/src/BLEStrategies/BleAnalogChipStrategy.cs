/*
 * Gives three platforms BLE access to the AnalogChip register space. The class adds no logic of
 * its own: its constructor passes the device, the platform and the AnalogChip marker to the 16-bit
 * register-space base class, which does the work.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
    /// <summary>
    /// The three attributes register this one class for each platform under the space name
    /// AnalogChip, so all three platforms share the same code path.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote5Platform), Protocols.DirectBle, SpaceName = "AnalogChip")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(Coyote6Platform), Protocols.DirectBle, SpaceName = "AnalogChip")]
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.DirectBle, SpaceName = "AnalogChip")]
    public class BleAnalogChipStrategy : BleLolaRegisterSpace16Strategy
    {
        private const SpaceMarker SpaceMarker = CyveZo.Ratatosk.SpaceMarker.AnalogChip;

        public BleAnalogChipStrategy(BluetoothCommunicationDevice device, Platform platform)
            : base(device, platform, SpaceMarker.AnalogChip)
        {
        }
    }
}
