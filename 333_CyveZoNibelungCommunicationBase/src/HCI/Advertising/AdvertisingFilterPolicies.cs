/*
 * Filter policy as two bits: 0x01 limits connection requests and 0x02 scan requests to the white
 * list; 0x03 sets both.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.HCI.Advertising
{
	[Flags]
	public enum AdvertisingFilterPolicies : byte
	{
		None = 0x00,
		ProcessScanAndConnectionRequestsFromAllDevices = 0x00,
		ProcessConnectionRequestsOnlyFromWhiteList     = 0x01,
		ProcessScanRequestsOnlyFromWhiteList           = 0x02,
		ProcessScanAndConnectionRequestsOnlyFromWhiteList = 0x03,	
	}
}
