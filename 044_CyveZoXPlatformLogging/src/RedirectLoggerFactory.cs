/*
 * Creates RedirectLoggers that share one level and one callback, each tagged with the requested
 * name.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    public class RedirectLoggerFactory : ILoggerFactory
    {
        private readonly LogLevel _logLevel;
        private readonly Action<(string Name, LogLevel LogLevel, string Message)> _outputRedirect;

        public RedirectLoggerFactory(
            LogLevel logLevel,
            Action<(string Name, LogLevel LogLevel, string Message)> outputRedirect)
        {
            _logLevel = logLevel;
            // Not checked here; a null callback surfaces as ArgumentNullException from the
            // RedirectLogger constructor on each CreateLogger call.
            _outputRedirect = outputRedirect;
        }

        public ILogger CreateLogger(string loggerName)
        {
            return new RedirectLogger(loggerName, _logLevel, _outputRedirect);
        }
    }
}
