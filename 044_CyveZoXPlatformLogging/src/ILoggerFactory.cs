/*
 * Builds a logger for a name; the shown factories differ on whether a null name throws.
 */
namespace CyveZo.XPlatform.Logging
{
    public interface ILoggerFactory
    {
        ILogger CreateLogger(string loggerName);
    }
}
