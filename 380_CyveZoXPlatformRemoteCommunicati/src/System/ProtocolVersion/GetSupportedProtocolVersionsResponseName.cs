/*
 * Defines the one response name for the version query, owned by LocalClasses. The constructor is
 * private, so the static field below is the only instance.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	internal class GetSupportedProtocolVersionsResponseName : ResponseName
	{
		private GetSupportedProtocolVersionsResponseName(string name) :
			base(MessageOwner.LocalClasses, name)
		{
		}

		/// <summary>
		/// Uses the same string as the command name, so a request and its reply carry one wire
		/// name.
		/// </summary>
		public static readonly GetSupportedProtocolVersionsResponseName GetSupportedProtocolVersions =
			new GetSupportedProtocolVersionsResponseName("GetPeripheralSupportedProtocolVersions");
	}
}
