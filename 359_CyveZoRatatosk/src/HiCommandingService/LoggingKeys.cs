namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    /// Names of the loggers the HI commanding service classes write to.
    /// </summary>
    internal static class LoggingKeys
    {
        public const string HiCommandingServiceLogKey = HiCommandingServiceLoggingUtilities.LoggerName;
    }
}
