/*
 * Exposes the C7 Xram24 space over BLE as 24-bit integers in 3-byte words, starting at address
 * offset zero.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Smart, SpaceName = "Xram24")]
    public sealed class BleC7Xram24Strategy : BleC724BitStrategy
    {
        public BleC7Xram24Strategy(BluetoothCommunicationDevice device, Platform platform) : base(device, platform, 0)
        {
        }
    }
}
