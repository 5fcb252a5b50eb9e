/*
 * Declares the logging contract: a configured minimum level, a check per level, two general
 * WriteLog entry points, and a plain and an exception-taking shortcut for each of the six levels.
 */
namespace CyveZo.XPlatform.Logging
{
    public interface ILogger
    {
        LogLevel LogLevel { get; }
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsTraceEnabled { get; }
        bool IsWarnEnabled { get; }
        /// <summary>
        /// Writes at the given level; LoggerBase's shortcuts reach this only after their level
        /// check passes, while MultiLogger calls it directly on each child.
        /// </summary>
        void WriteLog(LogLevel logLevel, string message);
        void WriteLog(LogLevel logLevel, System.Exception ex, string message);
        void Debug(string message);
        void Debug(System.Exception ex, string message);
        void Error(string message);
        void Error(System.Exception ex, string message);
        void Fatal(string message);
        void Fatal(System.Exception ex, string message);
        void Info(string message);
        void Info(System.Exception ex, string message);
        void Trace(string message);
        void Trace(System.Exception ex, string message);
        void Warn(string message);
        void Warn(System.Exception ex, string message);
    }
}
