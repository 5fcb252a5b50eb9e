/*
 * Severity in ascending order; LoggerBase compares these numerically, so member order matters.
 */
namespace CyveZo.XPlatform.Logging
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off,
    }
}
