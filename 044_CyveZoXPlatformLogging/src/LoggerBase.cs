/*
 * Implements every level shortcut of the logger contract on top of two abstract WriteLog methods,
 * so a concrete logger only has to produce output. Each shortcut checks its matching Is...Enabled
 * property and, if it is true, forwards to WriteLog with its fixed level. The checks read the
 * virtual LogLevel property, which a subclass may override to compute a level instead of using the
 * constructor's value.
 */
namespace CyveZo.XPlatform.Logging
{
    public abstract class LoggerBase : ILogger
    {
        /// <summary>
        /// Without an explicit level the logger starts at Error, so only Error and Fatal pass the
        /// shortcut checks.
        /// </summary>
        protected LoggerBase() : this(LogLevel.Error) { }
        protected LoggerBase(LogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        public virtual LogLevel LogLevel { get; }
        /// <summary>
        /// A level counts as enabled when the configured minimum sorts at or below it: with Warn
        /// (3) configured, IsDebugEnabled tests 3 &lt;= 1 and is false, while IsErrorEnabled tests
        /// 3 &lt;= 4 and is true. A configured Off (6) disables them all.
        /// </summary>
        public virtual bool IsDebugEnabled => LogLevel <= LogLevel.Debug && LogLevel != LogLevel.Off;
        public virtual bool IsErrorEnabled => LogLevel <= LogLevel.Error && LogLevel != LogLevel.Off;
        public virtual bool IsFatalEnabled => LogLevel <= LogLevel.Fatal && LogLevel != LogLevel.Off;
        public virtual bool IsInfoEnabled => LogLevel <= LogLevel.Info && LogLevel != LogLevel.Off;
        public virtual bool IsTraceEnabled => LogLevel <= LogLevel.Trace && LogLevel != LogLevel.Off;
        public virtual bool IsWarnEnabled => LogLevel <= LogLevel.Warn && LogLevel != LogLevel.Off;

        /// <summary>
        /// Subclasses get the level already filtered by the shortcuts, but code that calls WriteLog
        /// directly bypasses that check.
        /// </summary>
        public abstract void WriteLog(LogLevel logLevel, string message);
        public abstract void WriteLog(LogLevel logLevel, System.Exception ex, string message);

        /// <summary>
        /// Each shortcut gates on its matching property so that WriteLog is not reached for
        /// disabled levels; the exception overloads follow the same pattern.
        /// </summary>
        public virtual void Debug(string message)
        {
            if (IsDebugEnabled)
            {
                WriteLog(LogLevel.Debug, message);
            }
        }

        public virtual void Debug(System.Exception ex, string message)
        {
            if (IsDebugEnabled)
            {
                WriteLog(LogLevel.Debug, ex, message);
            }
        }

        public virtual void Error(string message)
        {
            if (IsErrorEnabled)
            {
                WriteLog(LogLevel.Error, message);
            }
        }

        public virtual void Error(System.Exception ex, string message)
        {
            if (IsErrorEnabled)
            {
                WriteLog(LogLevel.Error, ex, message);
            }
        }

        public virtual void Fatal(string message)
        {
            if (IsFatalEnabled)
            {
                WriteLog(LogLevel.Fatal, message);
            }
        }

        public virtual void Fatal(System.Exception ex, string message)
        {
            if (IsFatalEnabled)
            {
                WriteLog(LogLevel.Fatal, ex, message);
            }
        }

        public virtual void Info(string message)
        {
            if (IsInfoEnabled)
            {
                WriteLog(LogLevel.Info, message);
            }
        }

        public virtual void Info(System.Exception ex, string message)
        {
            if (IsInfoEnabled)
            {
                WriteLog(LogLevel.Info, ex, message);
            }
        }

        public virtual void Trace(string message)
        {
            if (IsTraceEnabled)
            {
                WriteLog(LogLevel.Trace, message);
            }
        }

        public virtual void Trace(System.Exception ex, string message)
        {
            if (IsTraceEnabled)
            {
                WriteLog(LogLevel.Trace, ex, message);
            }
        }

        public virtual void Warn(string message)
        {
            if (IsWarnEnabled)
            {
                WriteLog(LogLevel.Warn, message);
            }
        }

        public virtual void Warn(System.Exception ex, string message)
        {
            if (IsWarnEnabled)
            {
                WriteLog(LogLevel.Warn, ex, message);
            }
        }
    }
}
