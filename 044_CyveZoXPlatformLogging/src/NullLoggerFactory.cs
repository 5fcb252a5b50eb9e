/*
 * Hands out a new discarding logger for any non-null name; the name is otherwise unused.
 */
namespace CyveZo.XPlatform.Logging
{
    public class NullLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(string loggerName)
        {
            if(loggerName == null)
            {
                throw new System.ArgumentNullException(nameof(loggerName));
            }

            return new NullLogger();
        }
    }
}
