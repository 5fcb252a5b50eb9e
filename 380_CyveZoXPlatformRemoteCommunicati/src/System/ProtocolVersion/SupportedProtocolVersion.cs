/*
 * Publishes this side's version range: minimum 7, maximum 12.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	public static class SupportedProtocolVersion
	{
		public static readonly ProtocolVersionInfo ProtocolVersion = new ProtocolVersionInfo(7, 12);
	}
}
