/*
 * Passes each accepted entry, tagged with the logger's name and level, to a caller-supplied
 * callback as a tuple instead of writing output itself.
 */
using System;

namespace CyveZo.XPlatform.Logging
{
    public class RedirectLogger : LoggerBase
    {
        private readonly string _name;
        private readonly Action<(string Name, LogLevel LogLevel, string Message)> _outputRedirect;

        public RedirectLogger(
            string name,
            LogLevel logLevel,
            Action<(string Name, LogLevel LogLevel, string Message)> outputRedirect) : base(logLevel)
        {
            _name = name;
            _outputRedirect = outputRedirect ?? throw new ArgumentNullException(nameof(outputRedirect));
        }

        public override void WriteLog(LogLevel logLevel, string message)
        {
            _outputRedirect((_name, logLevel, message));
        }

        public override void WriteLog(LogLevel logLevel, Exception ex, string message)
        {
            // The exception is appended to the text in its string form after a newline, so the
            // callback still receives a single message.
            WriteLog(logLevel, $"{message}\nException: {ex}");
        }
    }
}
