/*
 * A logger that writes nothing; it is fixed at Off, so every shortcut check fails before WriteLog.
 */
namespace CyveZo.XPlatform.Logging
{
    public class NullLogger : LoggerBase
    {
        public NullLogger() : base(LogLevel.Off)
        {
        }

        public override void WriteLog(LogLevel logLevel, string message)
        {
            // Direct WriteLog calls still reject a null message, though nothing is output at any
            // level.
            if (message == null)
            {
                throw new System.ArgumentNullException(nameof(message));
            }
        }

        public override void WriteLog(LogLevel logLevel, System.Exception ex, string message)
        {
            if (message == null)
            {
                throw new System.ArgumentNullException(nameof(message));
            }
        }
    }
}
