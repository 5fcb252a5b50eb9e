/*
 * Writes a payload that has been split into segments to a BLE characteristic, segment by segment.
 * The caller must assign Segments before Execute. Each segment except the last is sent without
 * waiting. The last one goes through a send-and-wait call given the notification UUID,
 * SuccessStatus and the timeout. When a status callback is supplied, a notification handler that
 * stays subscribed for the whole write completes a task that the last segment also waits on. The
 * subscription is removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.Ble.Contracts;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;
using NLog;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class BleWriteHiCommandingServiceCommand : HiCommandingServiceCommand, IWriteHiCommandingServiceOperationCommand
    {
        private readonly Uuid _writeUuid;
        private readonly Uuid _notificationUuid;
        private readonly Func<byte[], bool> _statusCallback;
        private readonly Logger _logger;

        /// <summary>
        /// Only successStatus is required. statusCallback may be null, which skips the extra wait
        /// after the last segment, and rawData is stored without a check.
        /// </summary>
        public BleWriteHiCommandingServiceCommand(
            Uuid writeUuid,
            Uuid notificationUuid,
            IReadOnlyList<byte> rawData,
            IReadOnlyList<byte> successStatus,
            Func<byte[], bool> statusCallback = null)
        {
            _writeUuid = writeUuid;
            _notificationUuid = notificationUuid;
            _statusCallback = statusCallback;
            RawData = rawData;
            _logger = LogManager.GetLogger("Ratatosk.Platforms.HiCommandingService");
            SuccessStatus = successStatus ?? throw new ArgumentNullException(nameof(successStatus));
        }

        public IReadOnlyList<byte> RawData { get; }

        /// <summary>
        /// Gets or sets the segments.
        /// </summary>
        /// <value>
        /// The segments.
        /// </value>
        public IReadOnlyList<IReadOnlyList<byte>> Segments { get; set; }

        /// <summary>
        /// The bytes handed to MonauralGattSendAndWait with the last segment, copied into a fresh
        /// array on each call.
        /// </summary>
        private IReadOnlyList<byte> SuccessStatus { get; }

        public void Execute(Side side, IBluetoothLowEnergyDevice communicationDevice, TimeSpan timeout)
        {
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this, $"{nameof(side)}={side}, bleCommunicationDevice={communicationDevice?.ToString() ?? "unknown"}, {nameof(timeout)}={timeout}");
            }
            if (communicationDevice == null)
            {
                throw new ArgumentNullException(nameof(communicationDevice));
            }

            WriteSingleCommand(communicationDevice, side, timeout);
        }

        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        private void WriteSingleCommand(IBluetoothLowEnergyDevice device, Side side, TimeSpan timeout)
        {
            // Segments has no default, so Execute fails with InvalidOperationException until it is
            // set. An empty list passes this check, writes nothing and never waits, though it
            // still subscribes and unsubscribes.
            if (Segments == null)
            {
                throw new InvalidOperationException($"{nameof(Segments)} was null");
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"On side {side}");
            }

            var outerIndex = 0;

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Writing {Segments.Count} segments to {nameof(side)}={side}.");
            }
            var tcs = new TaskCompletionSource<bool>();
            // One tcs is shared by all segments. A notification that satisfies the callback while
            // earlier segments are still being sent already completes it, and the final wait then
            // returns at once. Without a callback, notifications are only logged.
            void notificationEventHandler(object sender, BleNotificationEventArgs notificationEventArgs)
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Notification received: {nameof(side)}={side}, notificationUuid={_notificationUuid}");
                }
                if (_statusCallback != null && _statusCallback(notificationEventArgs.Value.ToArray()))
                {
                    if (_logger?.IsTraceEnabled == true)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Setting task complete to true on {nameof(side)}={side}.");
                    }
                    tcs.SetResult(true);
                }
                else
                {
                    if (_logger?.IsTraceEnabled == true)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"StatusCallback={_statusCallback}, {nameof(side)}={side}");
                    }
                }
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Subscribing to notifications: {nameof(side)}={side}, notificationUuid={_notificationUuid}");
            }
            device.SubscribeNotification(side, _notificationUuid, notificationEventHandler);
            try
            {
                foreach (var segment in Segments)
                {
                    // isLast is true only for the final index. With three segments, indices 0 and
                    // 1 use a plain send and index 2 uses the send-and-wait; a single segment is
                    // itself the last.
                    WriteSegment(device, side, timeout, segment.ToArray(), outerIndex == Segments.Count - 1, tcs);
                    outerIndex++;
                }
            }
            finally
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Unsubscribing to notifications: {nameof(side)}={side}, notificationUuid={_notificationUuid}");
                }
                // Runs even when a segment write throws, so the handler is unsubscribed on every
                // exit from this method.
                device.UnsubscribeNotification(side, _notificationUuid, notificationEventHandler);
            }
        }

        /// <summary>
        /// Writes the segment.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="side">The side.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="data">The data.</param>
        /// <param name="isLast">if set to <c>true</c> [is last].</param>
        private void WriteSegment(IBluetoothLowEnergyDevice device, Side side, TimeSpan timeout, byte[] data, bool isLast, TaskCompletionSource<bool> tcs)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"{nameof(side)}={side}, {nameof(timeout)}={timeout.TotalMilliseconds} ms, {nameof(isLast)}={isLast}, data={{{data.ToHexString()}}}");
            }
            if (isLast)
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Requesting MonauralGattSendAndWait: {nameof(side)}={side}, writeUuid={_writeUuid}, notificationUuid={_notificationUuid}, {nameof(timeout)}={timeout.TotalMilliseconds} ms, data={{{data.ToHexString()}}}");
                }
                // The timeout is passed in whole milliseconds: 2.5 s becomes 2500, and fractions
                // of a millisecond are dropped.
                device.MonauralGattSendAndWait(side, _writeUuid, data, _notificationUuid, SuccessStatus.ToArray(), (int)timeout.TotalMilliseconds);
            }
            else
            {
                if (_logger?.IsTraceEnabled == true)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Requesting MonauralGattSend: {nameof(side)}={side}, writeUuid={_writeUuid}, data={{{data.ToHexString()}}}");
                }
                device.MonauralGattSend(side, _writeUuid, data);
            }

            // Earlier segments, and any write without a status callback, return here. Only the
            // last segment with a callback does the second wait below.
            if (!isLast || _statusCallback == null)
            {
                return;
            }

            if (_logger?.IsTraceEnabled == true)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, $"Waiting for response. Timeout={timeout.TotalMilliseconds} ms, {nameof(side)}={side}");
            }
            // This wait gets its own full timeout after the send-and-wait call returns. Its result
            // is not checked, so a timeout here ends the write without an exception.
            tcs.Task.Wait(timeout);
        }
    }
}
