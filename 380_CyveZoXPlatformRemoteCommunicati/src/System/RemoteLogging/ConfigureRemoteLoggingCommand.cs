/*
 * Builds the command that sends a list of logger-name filters and levels to configure remote
 * logging. Both constructors leave the list non-null, though the public setter can still assign
 * null.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	public class ConfigureRemoteLoggingCommand : CommandBase
	{
		public RemoteLoggingParameter[] RemoteLoggingParameters { get; set; }

		public ConfigureRemoteLoggingCommand() :
			base(RemoteLoggingCommandName.ConfigureRemoteLogging)
		{
			RemoteLoggingParameters = Array.Empty<RemoteLoggingParameter>();
		}

		public ConfigureRemoteLoggingCommand(params RemoteLoggingParameter[] remoteLoggingParameters) :
			base(RemoteLoggingCommandName.ConfigureRemoteLogging)
		{
			// Calling with no arguments gives an empty array through params. Only an explicit null
			// array throws.
			RemoteLoggingParameters = remoteLoggingParameters ?? throw new ArgumentNullException(nameof(remoteLoggingParameters));
		}

		public override string ToString()
		{
			// The null check covers the public setter. A null or empty list prints <Empty>.
			// Otherwise each parameter goes on its own line, joined by a newline plus two spaces.
			if (RemoteLoggingParameters != null && RemoteLoggingParameters.Any())
			{
				return string.Join($"{Environment.NewLine}  ", RemoteLoggingParameters.Select(p => p.ToString()));
			}

			return "<Empty>";
		}
	}
}
