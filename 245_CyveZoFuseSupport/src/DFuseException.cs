using System;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// A failure of the program's own work, with how severe it is and the key that names it.
    /// </summary>
    public class DFuseException : Exception
    {
        public DFuseException(string message) : this(message, ExceptionSeverity.Critical)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity) : this(message, severity, 0)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, int key) : this(message, severity, key, null)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, SupportLayers layer) : this(message, severity, (int)layer)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, ErrorCode code) : this(message, severity, (int)code)
        {
        }

        public DFuseException(string message, ExceptionSeverity severity, int key, Exception innerException) : base(message, innerException)
        {
            Severity = severity;
            Key = key;
        }

        public ExceptionSeverity Severity { get; }

        public int Key { get; }

        /// <summary>
        /// Wraps another exception, keeping its message and stack in the inner exception; an
        /// exception nobody handled is of Unhandled severity.
        /// </summary>
        public static DFuseException Cast(Exception exception)
        {
            return new DFuseException(exception.Message, ExceptionSeverity.Unhandled, 0, exception);
        }
    }

    /// <summary>
    /// The layer an exception was raised in; its number is the exception's key.
    /// </summary>
    public enum SupportLayers
    {
        BusinessLayer = 1
    }

    /// <summary>
    /// The failure an exception names; its number is the exception's key (after the layers' keys).
    /// </summary>
    public enum ErrorCode
    {
        FileSchemaMissMatch = 2
    }

    public static class ExceptionFactory
    {
        public static DFuseException DFuseException(string message)
        {
            return new DFuseException(message);
        }

        public static DFuseException DFuseException(string message, ExceptionSeverity severity, int key)
        {
            return new DFuseException(message, severity, key);
        }
    }
}
