/*
 * Carries one log entry as a System-owned event: logger name, level, message, and an exception's
 * message and stack trace when one was logged. IsException decides from the exception message
 * alone. ToString uses that result to choose whether the exception message is printed.
 */
using System;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging
{
	public class MessageLoggedEvent : EventBase
	{
		public string ExceptionMessage { get; set; }
		public string ExceptionStackTrace { get; set; }
		public string LoggerName { get; set; }
		public Logging.LogLevel LogLevel { get; set; }
		public string LogMessage { get; set; }

		/// <summary>
		/// A null or empty exception message counts as no exception, even when a stack trace is
		/// present.
		/// </summary>
		public bool IsException()
		{
			return !string.IsNullOrEmpty(ExceptionMessage);
		}

		/// <summary>
		/// The defaults are empty strings rather than null, with level Off, so IsException and
		/// ToString work on a fresh instance.
		/// </summary>
		public MessageLoggedEvent() :
			base(RemoteLoggingEventName.MessageLogged)
		{
			LoggerName = "";
			LogLevel = Logging.LogLevel.Off;
			LogMessage = "";

			ExceptionMessage = "";
			ExceptionStackTrace = "";
		}

		public MessageLoggedEvent(
			string loggerName, Logging.LogLevel logLevel, string logMessage,
			string exceptionMessage, string exceptionStackTrace) :
			base(RemoteLoggingEventName.MessageLogged)
		{
			LoggerName = loggerName ?? throw new ArgumentNullException(nameof(loggerName));
			LogLevel = logLevel;
			LogMessage = logMessage ?? throw new ArgumentNullException(nameof(logMessage));

			// Unlike the logger name and message, the exception fields accept null, and
			// IsException reads null as no exception.
			ExceptionMessage = exceptionMessage;
			ExceptionStackTrace = exceptionStackTrace;
		}

		public override string ToString()
		{
			if (IsException())
			{
				// The stack trace is not part of either output.
				return $"{base.ToString()}, {nameof(ExceptionMessage)}: {ExceptionMessage}, {nameof(LoggerName)}: {LoggerName}, {nameof(LogLevel)}: {LogLevel}, {nameof(LogMessage)}: {LogMessage}";
			}

			return $"{base.ToString()}, {nameof(LoggerName)}: {LoggerName}, {nameof(LogLevel)}: {LogLevel}, {nameof(LogMessage)}: {LogMessage}";
		}
	}
}
