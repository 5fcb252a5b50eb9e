/*
 * Acknowledges a configure-remote-logging command. It holds no data, and its one constructor
 * passes a null error code and message to the base.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	public class ConfigureRemoteLoggingResponse : ResponseBase
	{
		public ConfigureRemoteLoggingResponse() :
			base(RemoteLoggingResponseName.ConfigureRemoteLogging, null, null)
		{
		}
	}
}
