/*
 * Holds two short arrays, a hybrid identifier and a Bluetooth address, which only code in the same
 * assembly can set, and formats both into one readable line through ArrayStringSerializer.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class CloudIdentityData
    {
        public short[] HybridIdentifier { get; internal set; }
        public short[] BluetoothAddress { get; internal set; }

        public override string ToString()
        {
            return String.Format("HIID: {0}, BT: {1}", ArrayStringSerializer<short>.ToString(HybridIdentifier), ArrayStringSerializer<short>.ToString(BluetoothAddress));
        }
    }
}
