/*
 * Holds two short arrays and formats them on one line; the setters are internal, so only this
 * assembly fills them.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public class CloudIdentityData
    {
        public short[] HybridIdentifier { get; internal set; }
        public short[] BluetoothAddress { get; internal set; }

        public override string ToString()
        {
            return $"HIID: {ArrayStringSerializer<short>.ToString(HybridIdentifier)}, BT: {ArrayStringSerializer<short>.ToString(BluetoothAddress)}";
        }
    }
}
