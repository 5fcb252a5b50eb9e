using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	/// <summary>
	/// Its wire name matches the response name, so the request and its answer share one string.
	/// Owned by LocalClasses, so the central may send it while Ready, before the reset makes the
	/// link Live.
	/// </summary>
	internal class GetSupportedProtocolVersionsCommandName : CommandName
	{
		private GetSupportedProtocolVersionsCommandName(string name) :
			base(MessageOwner.LocalClasses, name)
		{
		}

		/// <summary>
		/// This string is the message name, so it must stay the same as in
		/// GetSupportedProtocolVersionsResponseName.
		/// </summary>
		public static readonly GetSupportedProtocolVersionsCommandName GetSupportedProtocolVersions =
			new GetSupportedProtocolVersionsCommandName("GetPeripheralSupportedProtocolVersions");
	}
}
