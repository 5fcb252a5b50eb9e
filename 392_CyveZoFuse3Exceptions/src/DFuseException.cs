using System;

namespace CyveZo.Fuse3.Exceptions
{
    /// <summary>
    /// A failure of the program's own work, with how severe it is and the key that names it.
    /// </summary>
    public class DFuseException : Exception
    {
        public ExceptionSeverity Severity { get; }

        public int Key { get; }

        public DFuseException(string message)
            : this(message, ExceptionSeverity.Error, ExceptionKeys.UNKNOWN_EXCEPTION, null)
        {
        }

        public DFuseException(string message, Exception exception)
            : this(message, ExceptionSeverity.Error, ExceptionKeys.UNKNOWN_EXCEPTION, exception)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity)
            : this(message, severity, ExceptionKeys.UNKNOWN_EXCEPTION, null)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, Exception exception)
            : this(message, severity, ExceptionKeys.UNKNOWN_EXCEPTION, exception)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, int key)
            : this(message, severity, key, null)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, int key, Exception exception)
            : base(message, exception)
        {
            Severity = severity;
            Key = key;
        }
    }

    /// <summary>
    /// How severe a <see cref="DFuseException"/> is, least severe first.
    /// </summary>
    public enum ExceptionSeverity
    {
        Low,
        Minor,
        Warning,
        Error,
        Major,
        Critical,
        Abort,
        ForceLogoff,
        FATAL
    }

    /// <summary>
    /// Keys that name a <see cref="DFuseException"/>.
    /// </summary>
    public static class ExceptionKeys
    {
        public const int UNKNOWN_EXCEPTION = 0;
    }
}
