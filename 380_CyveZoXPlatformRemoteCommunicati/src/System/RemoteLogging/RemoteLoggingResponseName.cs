/*
 * Names the configure-remote-logging response under the System owner. The wire string comes from
 * the field's own name, ConfigureRemoteLogging, the same string as the command.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	internal class RemoteLoggingResponseName : ResponseName
	{
		public RemoteLoggingResponseName(string name) :
			base(MessageOwner.System, name)
		{
		}

		public static RemoteLoggingResponseName ConfigureRemoteLogging = new RemoteLoggingResponseName(nameof(ConfigureRemoteLogging));
	}
}
