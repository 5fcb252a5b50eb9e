/*
 * Exposes the C7 XRAM space over BLE as 16-bit values held in 3-byte words, with an address offset
 * of zero.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Smart, SpaceName = "Xram")]
    public sealed class BleC7XRamStrategy : BleC716BitStrategy
    {
        public BleC7XRamStrategy(BluetoothCommunicationDevice device, Platform platform) : base(device, platform, 0)
        {
        }
    }
}
