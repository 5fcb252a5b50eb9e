/*
 * Byte codes naming the packet type of a received advertising report, scan responses included.
 */
#pragma warning disable 1591

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising {
	public enum AdvertisingEventType : byte
	{
		ADV_IND = 0x00,
		ADV_DIRECT_IND = 0x01,
		ADV_SCAN_IND  = 0x02,
		ADV_NONCONN_IND  = 0x03,
		SCAN_RSP   = 0x04,
	}
}
