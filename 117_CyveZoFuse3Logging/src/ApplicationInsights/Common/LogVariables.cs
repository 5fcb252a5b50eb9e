namespace CyveZo.Fuse3.Logging.ApplicationInsights.Common
{
    /// <summary>
    /// Names of log variables shared between the target and what reads its messages.
    /// </summary>
    internal static class LogVariables
    {
        /// <summary>
        /// Application insights connection string from the target that wrote the log message.
        /// </summary>
        internal const string ConnectionString = "applicationInsightsConnectionString";
    }
}
