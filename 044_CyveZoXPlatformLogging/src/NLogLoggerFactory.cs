namespace CyveZo.XPlatform.Logging
{
    /// <summary>
    /// Creates loggers that write to the NLog logger of the same name, at the level NLog's
    /// configuration enables.
    /// </summary>
    public class NLogLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string loggerName)
        {
            return new NLogLogger(NLog.LogManager.GetLogger(loggerName));
        }

        private class NLogLogger : LoggerBase
        {
            private readonly NLog.Logger _logger;

            public NLogLogger(NLog.Logger logger) : base(LogLevel.Trace)
            {
                _logger = logger;
            }

            public override void WriteLog(LogLevel logLevel, string message)
            {
                _logger.Log(NLog.LogLevel.FromString(logLevel.ToString()), message);
            }

            public override void WriteLog(LogLevel logLevel, System.Exception ex, string message)
            {
                _logger.Log(NLog.LogLevel.FromString(logLevel.ToString()), ex, message);
            }
        }
    }
}
