/*
 * Sends one operation payload to a BLE execute characteristic and collects the notifications that
 * come back on a second characteristic. The notification handler is subscribed before the write
 * and removed in a finally block even when the send throws, so notifications that arrive right
 * after the send can already be captured. Each notification is appended to a shared buffer and
 * passed to the status callback. The first true result completes the task the caller waits on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.Ble.Contracts;
using NLog;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class BleExecuteHiCommandingServiceCommand : HiCommandingServiceCommand
    {
        private readonly Uuid _executeUuid;
        private readonly Uuid _notificationUuid;
        private readonly bool _withResponse;
        private readonly Logger _logger;

        /// <summary>
        /// Payload and status callback are required and throw ArgumentNullException when null. The
        /// UUIDs and withResponse are stored as given.
        /// </summary>
        public BleExecuteHiCommandingServiceCommand(
            Uuid executeUuid,
            Uuid notificationUuid,
            IReadOnlyList<byte> operationData,
            bool withResponse,
            Func<IReadOnlyList<byte>, bool> statusCallback)
        {
            _executeUuid = executeUuid;
            _notificationUuid = notificationUuid;
            _withResponse = withResponse;
            _logger = LogManager.GetLogger("Ratatosk.Platforms.HiCommandingService");
            OperationData = operationData ?? throw new ArgumentNullException(nameof(operationData));
            StatusCallback = statusCallback ?? throw new ArgumentNullException(nameof(statusCallback));
        }

        private IReadOnlyList<byte> OperationData { get; }

        private Func<IReadOnlyList<byte>, bool> StatusCallback { get; }

        public IReadOnlyList<byte> Execute(Side side, IBluetoothLowEnergyDevice bleCommunicationDevice, TimeSpan timeout)
        {
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this, $"{nameof(side)}={side}, {nameof(bleCommunicationDevice)}={bleCommunicationDevice?.ToString() ?? "unknown"}, {nameof(timeout)}={timeout}");
            }
            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"On side {side}");
            }

            if (bleCommunicationDevice == null)
            {
                throw new ArgumentNullException(nameof(bleCommunicationDevice));
            }

            // Completed by the notification handler; the calling thread blocks on its task further
            // down.
            var tcs = new TaskCompletionSource<bool>();
            var rawData = new List<byte>();

            // Runs for every notification while subscribed. Every notification, including earlier
            // partial ones, is kept in rawData, and only the callback decides when the response is
            // complete.
            void UnsubscribeNotificationAndExtractResponse(object sender, BleNotificationEventArgs notificationEventArgs)
            {
                var notificationData = notificationEventArgs.Value.ToList();
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Notification received on {nameof(side)}={side}: notificationUuid={_notificationUuid}, data={{{notificationData.ToHexString()}}}");
                }
                rawData.AddRange(notificationData);

                if (StatusCallback(notificationData))
                {
                    tcs.SetResult(true);
                }
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Subscribing: {nameof(side)}={side}, notificationUuid={_notificationUuid}");
            }
            bleCommunicationDevice.SubscribeNotification(side, _notificationUuid, UnsubscribeNotificationAndExtractResponse);
            try
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"MonauralGattSend: {nameof(side)}={side}, executeUuid={_executeUuid}, data={{{OperationData.ToHexString()}}}");
                }
                bleCommunicationDevice.MonauralGattSend(side, _executeUuid, OperationData.ToArray());

                // Without a response the method returns right after the write. The finally block
                // still unsubscribes, so later notifications are not collected.
                if (!_withResponse)
                {
                    if (_logger?.IsTraceEnabled == true)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"withResponse on {nameof(side)}={side} set to false. Not waiting for response. Returning empty array.");
                    }
                    return Array.Empty<byte>();
                }

                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Wait for response on {nameof(side)}={side} with timeout: {timeout.TotalMilliseconds} ms");
                }
                // The Wait result is not checked: after a timeout the method returns whatever
                // notifications arrived so far, possibly none, instead of throwing.
                tcs.Task.Wait(timeout);
            }
            finally
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Unsubscribing: {nameof(side)}={side}, notificationUuid={_notificationUuid}");
                }
                bleCommunicationDevice.UnsubscribeNotification(side, _notificationUuid, UnsubscribeNotificationAndExtractResponse);
            }

            // Reached only after the finally block has unsubscribed the handler, and the caller
            // receives the same list the handler filled.
            return rawData;
        }
    }
}
