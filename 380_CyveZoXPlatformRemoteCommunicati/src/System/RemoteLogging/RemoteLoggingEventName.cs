/*
 * Names the message-logged event under the System owner. The wire string comes from the field's
 * own name, MessageLogged.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	internal class RemoteLoggingEventName : EventName
	{
		public RemoteLoggingEventName(string name) :
			base(MessageOwner.System, name)
		{
		}

		public static RemoteLoggingEventName MessageLogged = new RemoteLoggingEventName(nameof(MessageLogged));
	}
}
