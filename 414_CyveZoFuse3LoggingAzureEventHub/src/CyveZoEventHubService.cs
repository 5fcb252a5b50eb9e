// The event hub client of the logging libraries: a thin wrapper over the Azure
// Event Hubs producer client.
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Producer;
using CyveZo.Fuse3.Logging.AzureEventHub.Targets.Interfaces;

namespace CyveZo.Fuse3.Logging.AzureEventHub.Targets.Services
{
    public class CyveZoEventHubService : IEventHubService
    {
        private EventHubProducerClient? _Client;

        public void Connect(string connectionString, string eventHubName)
        {
            _Client = new EventHubProducerClient(connectionString, eventHubName);
        }

        public Task SendAsync(IEnumerable<EventData> events) => _Client!.SendAsync(events);

        public Task CloseAsync() => _Client?.CloseAsync() ?? Task.CompletedTask;

        public async ValueTask DisposeAsync()
        {
            if (_Client != null)
            {
                await _Client.DisposeAsync();
                _Client = null;
            }
        }
    }
}
