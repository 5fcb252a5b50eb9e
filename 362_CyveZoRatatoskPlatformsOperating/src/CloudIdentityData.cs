/*
 * Holds a hybrid identifier and a Bluetooth address as short arrays that only code in this
 * assembly can set, and prints both with ArrayStringSerializer.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class CloudIdentityData
    {
        public short[] HybridIdentifier { get; internal set; }

        public short[] BluetoothAddress { get; internal set; }

        public override string ToString()
        {
            return string.Format("HIID: {0}, BT: {1}", ArrayStringSerializer<short>.ToString(this.HybridIdentifier), ArrayStringSerializer<short>.ToString(this.BluetoothAddress));
        }
    }
}
