// Stand-in for the Application Insights NLog target of the logging libraries: holds the
// connection settings the program sets and, with no telemetry service here, hands each rendered
// event to NLog's internal log instead of sending it.
using System.Threading.Tasks;
using NLog;
using NLog.Common;
using NLog.Layouts;
using NLog.Targets;

namespace CyveZo.Fuse3.Logging.ApplicationInsights.Targets
{
    [Target("CyveZoApplicationInsights")]
    public class CyveZoApplicationInsightsTarget : TargetWithLayout
    {
        public Layout? ConnectionString { get; set; }

        public Layout? TenantId { get; set; }

        public Layout? ClientId { get; set; }

        public Layout? ClientSecret { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            InternalLogger.Debug("{0}: {1}", Name, RenderLogEvent(Layout, logEvent));
        }

        public Task FlushAsync()
        {
            var done = new TaskCompletionSource<object?>();
            Flush(ex => done.TrySetResult(null));
            return done.Task;
        }
    }
}
