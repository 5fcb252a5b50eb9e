/*
 * Holds two short arrays that can be set only inside the assembly, and prints both on one labelled
 * line through ArrayStringSerializer.
 */
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku2.Controls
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
