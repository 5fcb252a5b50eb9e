using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    /// <summary>
    /// Numbers outgoing packet batches and queues incoming packets: one queue per device and one
    /// common queue, each handled one item at a time in arrival order.
    /// </summary>
    internal abstract class DispatchStrategy
    {
        private readonly RemoteChannelRouterBase _router;
        private readonly object _queueLock = new object();
        private ConcurrentDictionary<Guid, Task> _deviceQueues = new ConcurrentDictionary<Guid, Task>();
        private Task _commonQueue = Task.CompletedTask;
        private long _sequenceNo;

        protected DispatchStrategy(ILogger logger, RemoteChannelRouterBase router, ISystemSettings settings)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _router = router ?? throw new ArgumentNullException(nameof(router));
        }

        protected ILogger Logger { get; }

        public virtual void AssignSequenceNumber(CommandRoot root)
        {
            root.SequenceNo = Interlocked.Increment(ref _sequenceNo);
        }

        public void Enqueue(CommandRoot root)
        {
            QueueItems(root.CreateDispatchItems());
        }

        protected abstract void QueueItems(List<DispatchItem> dispatchItems);

        protected abstract Task HandleResponses(IEnumerable<DispatchItem> items);

        protected void EnqueueCommonItem(DispatchItem item)
        {
            lock (_queueLock)
            {
                _commonQueue = Chain(_commonQueue, item);
            }
        }

        protected void EnqueueDeviceItem(Guid deviceId, DispatchItem item)
        {
            lock (_queueLock)
            {
                _deviceQueues[deviceId] = Chain(_deviceQueues.TryGetValue(deviceId, out var queue) ? queue : Task.CompletedTask, item);
            }
        }

        protected void RemoveDeviceQueue(Guid deviceId)
        {
            _deviceQueues.TryRemove(deviceId, out _);
        }

        protected Guid? GetDeviceId(DispatchItem item)
        {
            switch (item.Item)
            {
                case DeviceCommandBase command:
                    return command.DeviceId;
                case DeviceResponseBase response:
                    return response.DeviceId;
                case DeviceEventBase deviceEvent:
                    return deviceEvent.DeviceId;
                case DeviceUpdateEvent update:
                    return update.DeviceId;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Starts numbering again and drops the device queues; items already queued still run.
        /// </summary>
        public void Reset()
        {
            Interlocked.Exchange(ref _sequenceNo, 0);
            _deviceQueues = new ConcurrentDictionary<Guid, Task>();
        }

        private Task Chain(Task queue, DispatchItem item)
        {
            return queue.ContinueWith(_ => Process(item), TaskScheduler.Default).Unwrap();
        }

        private async Task Process(DispatchItem item)
        {
            try
            {
                item.Responses = (await _router.ProcessPacket(item).ConfigureAwait(false)).ToList();
                await HandleResponses(new[] { item }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error dispatching {item}: {e.Message}");
            }
        }
    }
}
