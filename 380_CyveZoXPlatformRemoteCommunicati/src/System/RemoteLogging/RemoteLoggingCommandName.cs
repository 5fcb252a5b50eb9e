/*
 * Names the configure-remote-logging command under the System owner. The wire string comes from
 * the field's own name, ConfigureRemoteLogging.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	internal class RemoteLoggingCommandName : CommandName
	{
		public RemoteLoggingCommandName(string name) :
			base(MessageOwner.System, name)
		{
		}

		public static RemoteLoggingCommandName ConfigureRemoteLogging = new RemoteLoggingCommandName(nameof(ConfigureRemoteLogging));
	}
}
