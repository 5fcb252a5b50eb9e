/*
 * Pairs a logger-name filter with a log level. Each instance is one entry in the
 * configure-remote-logging command's list.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	public class RemoteLoggingParameter
	{
		public string LoggerNameFilter { get; set; }
		public Logging.LogLevel LogLevel { get; set; }

		/// <summary>
		/// Gives an empty filter with level Off. The other constructor rejects that filter value,
		/// because it throws on a null or empty filter.
		/// </summary>
		public RemoteLoggingParameter()
		{
			LoggerNameFilter = "";
			LogLevel = Logging.LogLevel.Off;
		}

		public RemoteLoggingParameter(string loggerNameFilter, Logging.LogLevel logLevel)
		{
			if (string.IsNullOrEmpty(loggerNameFilter)) throw new ArgumentException("Value cannot be null or empty.", nameof(loggerNameFilter));

			LoggerNameFilter = loggerNameFilter;
			LogLevel = logLevel;
		}

		public override string ToString()
		{
			return $"{nameof(LoggerNameFilter)}: {LoggerNameFilter}, {nameof(LogLevel)}: {LogLevel}";
		}
	}
}
