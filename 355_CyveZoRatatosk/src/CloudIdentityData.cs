/*
 * Holds two short arrays, a hybrid identifier and a Bluetooth address, by reference without
 * copying, and formats both for display.
 */
namespace CyveZo.Ratatosk
{
    public class CloudIdentityData
    {
        public short[] HybridIdentifier { get; internal set; }
        public short[] BluetoothAddress { get; internal set; }

        public CloudIdentityData(short[] hybridIdentifier, short[] btAddress)
        {
            HybridIdentifier = hybridIdentifier;
            BluetoothAddress = btAddress;
        }

        public override string ToString()
        {
            // Formatting of each array is left to ArrayStringSerializer<short>.
            return "HIID: " + ArrayStringSerializer<short>.ToString(HybridIdentifier) + ", BT: " +
                   ArrayStringSerializer<short>.ToString(BluetoothAddress);
        }
    }
}
