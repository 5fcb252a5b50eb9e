/*
 * ulong masks over a supported-states field; most states span several bits, so HasFlag needs every
 * bit of a mask while (value & mask) != 0 needs any one.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.HCI {
	[Flags]
	public enum LeSupportedStates : ulong
	{
		None = 0x0000000000,
		ScannableAdvertisingState = 0x0000280000,
		ConnectableAdvertisingState = 0x4900000000,
		NonConnectableAdvertisingState = 0x00100000,
		HighDutyCycleDirectedAdvertisingState = 0x3200000000,
		LowDutyCycleDirectedAdvertisingState = 0x124E0000000,
		ActiveScanningState = 0x008A800000,
		PassiveScanningState = 0x0045400000,
		InitiatingState = 0x20710C00000,
		ConnectionStateMasterRole = 0x3813080000,
		ConnectionStateSlaveRole = 0x3C00C300000,
	}
}
