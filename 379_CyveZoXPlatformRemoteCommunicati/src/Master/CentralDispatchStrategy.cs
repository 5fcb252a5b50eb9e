/*
 * Routes outgoing dispatch items on the central side into either a per-device ordering queue or
 * the common queue, and drops a device's queue once its disconnect is handled.
 * AssignSequenceNumber first records which device each device command targets, keyed by command
 * id. QueueItems can then place a response that has no device id of its own into that device's
 * queue, and a recorded pair is removed once it is used this way. Queueing and sequence numbering
 * themselves are done by the base class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    internal sealed class CentralDispatchStrategy : DispatchStrategy
    {
        /// <summary>
        /// Maps command id to target device id. Filled before sequencing and looked up by a
        /// response's Id; an entry is removed only when matched in MapDeviceIdFromCommandDeviceId.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> _seenDeviceCommandIdsToDeviceId = new ConcurrentDictionary<Guid, Guid>();

        public CentralDispatchStrategy(ILogger logger, RemoteChannelRouterBase router, ISystemSettings settings)
            : base(logger, router, settings)
        {
        }

        public override void AssignSequenceNumber(CommandRoot root)
        {
            var deviceCommands = root.Commands.OfType<DeviceCommandBase>();
            foreach (var deviceCommand in deviceCommands)
            {
                // TryAdd keeps the first device id if the same command id is seen twice; recording
                // happens before the base call runs.
                _seenDeviceCommandIdsToDeviceId.TryAdd(deviceCommand.Id, deviceCommand.DeviceId);
            }

            base.AssignSequenceNumber(root);
        }

        protected override void QueueItems(List<DispatchItem> dispatchItems)
        {
            try
            {
                // Each item is routed on its own, and a return inside the lambda only ends that
                // item. An exception, including the one from the default case, stops the remaining
                // items of the list and is logged below instead of rethrown.
                dispatchItems.ForEach(item => {
                    switch (item.Owner)
                    {
                        case DispatchOwnerType.Device:
                        case DispatchOwnerType.BleDevice:
                            // Device-owned responses take the manager routing toward a device
                            // queue; every other device-owned item goes to the common queue
                            // through the System case.
                            if (item.Item is DeviceResponseBase)
                                goto case DispatchOwnerType.Manager;
                            goto case DispatchOwnerType.System;
                        case DispatchOwnerType.Manager:
                        case DispatchOwnerType.BleManager:
                            var deviceId = GetDeviceId(item);
                            if (deviceId == null || deviceId == Guid.Empty)
                            {
                                // Fallback that only works for responses. Example: a Manager-owned
                                // response with no device id and Id X, where command X for device
                                // D was recorded in AssignSequenceNumber, gets D, and X is removed
                                // from the map.
                                deviceId = MapDeviceIdFromCommandDeviceId(item);
                            }

                            if (deviceId == null || deviceId == Guid.Empty)
                            {
                                Logger.Warn(
                                    $"Message with {DispatchOwnerType.Manager} owner type found, " +
                                    $"but device id not available. Using system queue as fallback.");
                                // Without any device id the item still gets queued, just not in
                                // device order.
                                base.EnqueueCommonItem(item);
                                return;
                            }

                            // Disconnect events and disconnect responses go to the common queue
                            // even when their device id is known; HandleResponses removes that
                            // device's queue when it sees them.
                            if (item.Item is DisconnectedEvent || item.Item is DisconnectResponse)
                            {
                                base.EnqueueCommonItem(item);
                                return;
                            }

                            base.EnqueueDeviceItem(deviceId.Value, item);
                            return;
                        case DispatchOwnerType.Unknown:
                        case DispatchOwnerType.System:
                        case DispatchOwnerType.CustomExtension:
                            base.EnqueueCommonItem(item);
                            return;
                        default:
                            throw new InvalidOperationException($"Unknown dispatch owner type {item.Owner}, item {item.Item}");
                    }
                });
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error adding packet to ordering queue: " + e.Message);
            }
        }

        /// <summary>
        /// Only does cleanup: for each disconnected event or disconnect response in the batch, the
        /// device's queue is removed. Other items are ignored, and the returned task is already
        /// complete.
        /// </summary>
        protected override Task HandleResponses(IEnumerable<DispatchItem> items)
        {
            foreach (var item in items)
            {
                if (item.Item is DisconnectedEvent deviceEvent)
                {
                    RemoveDeviceQueue(deviceEvent.DeviceId);
                }

                if (item.Item is DisconnectResponse deviceResponse)
                {
                    RemoveDeviceQueue(deviceResponse.DeviceId);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null for items that are not responses, and for responses whose Id was never
        /// recorded or was already used.
        /// </summary>
        private Guid? MapDeviceIdFromCommandDeviceId(DispatchItem item)
        {
            if (!(item.Item is ResponseBase response))
            {
                return null;
            }

            if (_seenDeviceCommandIdsToDeviceId.TryRemove(response.Id, out var deviceId))
            {
                return deviceId;
            }

            return null;
        }
    }
}
