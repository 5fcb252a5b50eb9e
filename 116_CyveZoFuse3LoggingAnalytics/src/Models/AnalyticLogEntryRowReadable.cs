/*
 * Holds one bool flag per log entry field, from app domain and application through thread and
 * timestamp, each named Is...Readable, settable, and false by default. Nothing in this class sets
 * or reads the flags itself.
 */
namespace CyveZo.Fuse3.Logging.Analytics.Models
{
    public class AnalyticLogEntryRowReadable
    {
        public bool IsAppDomainReadable { get; set; }
        public bool IsApplicationReadable { get; set; }
        public bool IsAssemblyFileVersionReadable { get; set; }
        public bool IsAssemblyVersionReadable { get; set; }
        public bool IsBrandReadable { get; set; }
        public bool IsClientIdReadable { get; set; }
        public bool IsEnvironmentReadable { get; set; }
        public bool IsEventPropertiesReadable { get; set; }
        public bool IsLevelReadable { get; set; }
        public bool IsMachineIdReadable { get; set; }
        public bool IsMessageReadable { get; set; }
        public bool IsMarketReadable { get; set; }
        public bool IsProcessNameReadable { get; set; }
        public bool IsSequenceNumberReadable { get; set; }
        public bool IsSessionIdReadable { get; set; }
        public bool IsStackTraceReadable { get; set; }
        public bool IsThreadReadable { get; set; }
        public bool IsTimestampReadable { get; set; }
    }
}
