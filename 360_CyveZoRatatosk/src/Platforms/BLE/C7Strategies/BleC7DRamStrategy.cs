/*
 * Gives byte-level access to the C7 data RAM over BLE under the space name Dram. The word size is
 * one byte, and addresses go to the base transfer unchanged, with no word-to-byte mapping and an
 * offset of zero.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Platforms.BLE.C7Strategies
{
    [ImplementsCommunicationStrategy(typeof(BluetoothCommunicationDevice), typeof(C7Platform), Protocols.Smart, SpaceName = "Dram")]
    public sealed class BleC7DRamStrategy : BleC7MemorySpaceStrategy<byte>
    {
        public BleC7DRamStrategy(BluetoothCommunicationDevice device, Platform platform) : base(device, platform, 0)
        {
        }

        public override void Read(Side side, int address, byte[] array, int offset, int count) => ExecuteRead(side, address, array, offset, count);

        public override void Write(Side side, int address, byte[] array, int offset, int count) => ExecuteWrite(side, address, array, offset, count);

        protected override int WordSizeInBytes => 1;
    }
}
