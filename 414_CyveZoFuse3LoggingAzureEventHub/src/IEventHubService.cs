// The event hub client interface of the logging libraries.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure.Messaging.EventHubs;

namespace CyveZo.Fuse3.Logging.AzureEventHub.Targets.Interfaces
{
    public interface IEventHubService : IAsyncDisposable
    {
        void Connect(string connectionString, string eventHubName);

        Task SendAsync(IEnumerable<EventData> events);

        Task CloseAsync();
    }
}
