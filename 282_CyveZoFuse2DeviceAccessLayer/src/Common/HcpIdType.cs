/*
 * Tells whether an HcpId value is a hex string (0) or a Guid (1).
 */
namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

public enum HcpIdType
{
	HexString = 0,
	Guid = 1
}
