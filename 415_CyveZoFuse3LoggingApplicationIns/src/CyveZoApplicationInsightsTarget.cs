// The Application Insights NLog target of the logging libraries: holds the connection settings
// the program sets and sends each rendered event as a trace through the Application Insights
// client.
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace CyveZo.Fuse3.Logging.ApplicationInsights.Targets
{
    [Target("CyveZoApplicationInsights")]
    public class CyveZoApplicationInsightsTarget : TargetWithLayout
    {
        private TelemetryClient? _Client;

        public Layout? ConnectionString { get; set; }

        public Layout? TenantId { get; set; }

        public Layout? ClientId { get; set; }

        public Layout? ClientSecret { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var connectionString = RenderLogEvent(ConnectionString, logEvent);
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            _Client ??= new TelemetryClient(new TelemetryConfiguration { ConnectionString = connectionString });
            _Client.TrackTrace(RenderLogEvent(Layout, logEvent));
        }

        public Task FlushAsync()
        {
            return _Client?.FlushAsync(CancellationToken.None) ?? Task.CompletedTask;
        }
    }
}
