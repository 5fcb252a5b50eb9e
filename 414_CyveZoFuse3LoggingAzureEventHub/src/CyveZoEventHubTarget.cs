// The event hub NLog target of the logging libraries: sends each rendered event to
// the event hub named by its settings, once both are set.
using System.Text;
using Azure.Messaging.EventHubs;
using NLog;
using NLog.Layouts;
using NLog.Targets;
using CyveZo.Fuse3.Logging.AzureEventHub.Targets.Services;

namespace CyveZo.Fuse3.Logging.AzureEventHub.Targets
{
    [Target("CyveZoEventHub")]
    public class CyveZoEventHubTarget : TargetWithLayout
    {
        private CyveZoEventHubService? _Service;

        public Layout? ConnectionString { get; set; }

        public Layout? EventHubName { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var connectionString = RenderLogEvent(ConnectionString, logEvent);
            var eventHubName = RenderLogEvent(EventHubName, logEvent);
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(eventHubName))
            {
                return;
            }

            if (_Service == null)
            {
                _Service = new CyveZoEventHubService();
                _Service.Connect(connectionString, eventHubName);
            }

            var data = new EventData(Encoding.UTF8.GetBytes(RenderLogEvent(Layout, logEvent)));
            _Service.SendAsync(new[] { data }).GetAwaiter().GetResult();
        }

        protected override void CloseTarget()
        {
            _Service?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _Service = null;
            base.CloseTarget();
        }
    }
}
