/*
 * Byte codes telling a waiting notification apart from a DFU status notification.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	public enum BleDfuNotifyType : byte
	{
		Waiting = 0x01,
		DfuStatus = 0x20
	}
}
