namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Where a calibration log entry is written (LogInfo.logType); 0, the short LogInfo form, logs
    /// nowhere.
    /// </summary>
    internal static class LoggingType
    {
        internal const int Console = 1;
        internal const int Recovery = 2;
        internal const int Both = 3;
    }
}
