using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion
{
	/// <summary>
	/// Command to ask a peripheral what versions of the protocol it supports
	/// </summary>
	public class GetSupportedProtocolVersionsCommand : CommandBase
	{
		/// <summary>
		/// Left at default, (0, 0), when the command is sent.
		/// </summary>
		public ProtocolVersionInfo Versions { get; set; }

		public GetSupportedProtocolVersionsCommand() :
			base(GetSupportedProtocolVersionsCommandName.GetSupportedProtocolVersions)
		{
			// default skips the constructor check, giving a (0, 0) range.
			Versions = default;
		}
	}
}
