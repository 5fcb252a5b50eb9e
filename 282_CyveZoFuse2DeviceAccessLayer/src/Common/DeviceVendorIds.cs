/*
 * Holds integer constants: one vendor id and five device ids numbered consecutively from 1 to 5.
 */
namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

public static class DeviceVendorIds
{
	public const int CyveZoVendorId = 5872;
	public const int SpeedLinkId = 1;
	public const int NoahLinkId = 2;
	public const int NoahLinkWirelessId = 3;
	public const int HiproUSBId = 4;
	public const int HiproId = 5;
}
