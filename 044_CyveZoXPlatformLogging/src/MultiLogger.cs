/*
 * Fans each log call out to several child loggers. Its level is the most verbose child level, so a
 * base-class shortcut passes when any child would accept the entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.Logging
{
    public class MultiLogger : LoggerBase
    {
        private readonly IEnumerable<ILogger> _loggers;

        public MultiLogger(IEnumerable<ILogger> loggers, LogLevel logLevel)
            : base(logLevel)
        {
            _loggers = loggers;
        }

        /// <summary>
        /// Recomputed from the children on every read by enumerating _loggers again; with no
        /// children it reports Trace.
        /// </summary>
        public override LogLevel LogLevel => (_loggers.Any()) ? _loggers.Min(x => x.LogLevel) : LogLevel.Trace;

        public override void WriteLog(LogLevel logLevel, string message)
        {
            foreach (var l in _loggers)
            {
                // Each child still filters by its own level, e.g. a Warn entry skips a child set
                // to Error.
                if (logLevel >= l.LogLevel)
                {
                    l.WriteLog(logLevel, message);
                }
            }
        }

        public override void WriteLog(LogLevel logLevel, System.Exception ex, string message)
        {
            foreach (var l in _loggers)
            {
                if (logLevel >= l.LogLevel)
                {
                    l.WriteLog(logLevel, ex, message);
                }
            }
        }
    }
}
