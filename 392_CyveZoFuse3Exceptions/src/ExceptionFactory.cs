namespace CyveZo.Fuse3.Exceptions
{
    /// <summary>
    /// Creates the exceptions the program raises, so callers name only what went wrong.
    /// </summary>
    public static class ExceptionFactory
    {
        public static DFuseException DFuseException(string message, ExceptionSeverity severity)
        {
            return new DFuseException(message, severity);
        }

        public static DFuseException DFuseException(string message, ExceptionSeverity severity, int key)
        {
            return new DFuseException(message, severity, key);
        }

        public static InternetConnectionException InternetConnectionException()
        {
            return new InternetConnectionException();
        }
    }
}
