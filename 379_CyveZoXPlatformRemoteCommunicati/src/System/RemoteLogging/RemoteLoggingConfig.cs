/*
 * Pairs a logger-name filter with a log level as an immutable value; the filter must be non-empty,
 * while the level is accepted as given.
 */
using System;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.RemoteCommunication.Central.System.RemoteLogging
{
    public sealed class RemoteLoggingConfig
    {
        public string LoggerNameFilter { get; }
        public LogLevel LogLevel { get; }

        public RemoteLoggingConfig(string loggerNameFilter, LogLevel logLevel)
        {
            // Only null and empty are rejected; a whitespace-only filter passes.
            if (string.IsNullOrEmpty(loggerNameFilter))
                throw new ArgumentException("Value cannot be null or empty.", nameof(loggerNameFilter));
            
            LoggerNameFilter = loggerNameFilter;
            LogLevel = logLevel;
        }

        public override string ToString() => $"{nameof(LoggerNameFilter)}: {LoggerNameFilter}, {nameof(LogLevel)}: {LogLevel}";
    }
}
