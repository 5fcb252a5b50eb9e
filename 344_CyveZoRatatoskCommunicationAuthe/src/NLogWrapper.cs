using System;
using NLog;
using CyveZo.XPlatform.Logging;
using LogLevel = CyveZo.XPlatform.Logging.LogLevel;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// Hands the cross-platform logger's entries to an NLog logger, at the level the NLog logger has.
    /// </summary>
    public class NLogWrapper : LoggerBase
    {
        private readonly Logger _logger;

        public NLogWrapper(Logger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override LogLevel LogLevel =>
            _logger.IsTraceEnabled ? LogLevel.Trace :
            _logger.IsDebugEnabled ? LogLevel.Debug :
            _logger.IsInfoEnabled ? LogLevel.Info :
            _logger.IsWarnEnabled ? LogLevel.Warn :
            _logger.IsErrorEnabled ? LogLevel.Error :
            _logger.IsFatalEnabled ? LogLevel.Fatal : LogLevel.Off;

        public override void WriteLog(LogLevel logLevel, string message)
        {
            _logger.Log(ToNLogLevel(logLevel), message);
        }

        public override void WriteLog(LogLevel logLevel, Exception ex, string message)
        {
            _logger.Log(ToNLogLevel(logLevel), ex, message);
        }

        private static NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            return NLog.LogLevel.FromOrdinal((int)logLevel);
        }
    }
}
