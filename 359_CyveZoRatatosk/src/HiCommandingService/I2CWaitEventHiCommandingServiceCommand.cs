/*
 * Polls a device event location over I2C once per second until the reply reports the expected
 * result or the caller cancels. Execute logs and hands off to WaitForEventCompletion, whose loop
 * calls CheckIfEventHasCompleted. That method sends 0x42 and the location and reads four bytes. It
 * passes only when AckCheck accepts them and bytes 2 and 3 match the first two bytes of the
 * configured success result. Failed checks and exceptions both lead to another poll after the
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class I2CWaitEventHiCommandingServiceCommand : I2CHiCommandingServiceCommand
    {
        private readonly byte i2CEventWaitLocation;
        /// <summary>
        /// Only its first two bytes are used, compared against reply bytes 2 and 3.
        /// </summary>
        private readonly IReadOnlyList<byte> I2CEventWaitSuccessResult;
        /// <summary>
        /// Pause between polls, fixed at one second.
        /// </summary>
        private readonly TimeSpan _backgroundDelay;
        private readonly Logger _logger;

        public I2CWaitEventHiCommandingServiceCommand(byte targetId, IReadOnlyList<byte> i2CEventWaitSuccessResult)
        {
            i2CEventWaitLocation = targetId;
            I2CEventWaitSuccessResult = i2CEventWaitSuccessResult;
            _backgroundDelay = TimeSpan.FromSeconds(1);
            _logger = LogManager.GetLogger("Ratatosk.Platforms.HiCommandingService");
        }

        public void Execute(Side side, IPlatform platform, I2CCommunicationDevice i2CCommunicationDevice,
            CancellationToken cancellationToken)
        {
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform.Name}, {nameof(i2CCommunicationDevice)}={i2CCommunicationDevice?.Name}, {nameof(cancellationToken)}.{nameof(CancellationToken.IsCancellationRequested)}={cancellationToken.IsCancellationRequested}");
            }

            WaitForEventCompletion(side, platform, i2CCommunicationDevice, cancellationToken);
        }

        private void WaitForEventCompletion(Side side, IPlatform platform, I2CCommunicationDevice i2CCommunicationDevice, CancellationToken token)
        {
            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform?.Name ?? "unknown"}, {nameof(i2CCommunicationDevice)}={i2CCommunicationDevice?.Name ?? "unknown"}, {nameof(token)}.{nameof(CancellationToken.IsCancellationRequested)}={token.IsCancellationRequested}");
            }

            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this, "Wait for event completion...");
            }

            // The loop has no time limit of its own; it ends only on success or cancellation.
            while (!token.IsCancellationRequested)
            {
                token.ThrowIfCancellationRequested();
                // Any exception from a poll, including communication failures, is logged at trace
                // level only, and the loop keeps polling.
                try
                {
                    var success = CheckIfEventHasCompleted(side, platform, i2CCommunicationDevice);
                    if (success)
                    {
                        if (_logger.IsTraceEnabled)
                        {
                            HiCommandingServiceLoggingUtilities.Trace(_logger, this, "...event completed.");
                        }

                        return;
                    }
                }
                catch (Exception ex)
                {
                    if (_logger.IsTraceEnabled)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, "Warning: exception during wait for event completion. Continue processing.");
                    }
                    if (_logger.IsTraceEnabled)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, ex.Message);
                    }
                    if (_logger.IsTraceEnabled)
                    {
                        HiCommandingServiceLoggingUtilities.Trace(_logger, this, ex.StackTrace);
                    }
                }
                // Waits one second but wakes early on cancellation; Wait(token) then throws
                // OperationCanceledException, so a cancel during the delay does not reach the
                // TimeoutException below.
                Task.Delay(_backgroundDelay, token).Wait(token);
            }

            // Reached when the token is already cancelled on entry, or becomes cancelled after a
            // delay completes but before the loop test; in those cases cancellation is reported as
            // a timeout.
            throw new TimeoutException("Timeout while waiting for fitting event to complete");
        }

        private bool CheckIfEventHasCompleted(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice)
        {
            using (var batch = new I2CCommunicationDeviceBatch(communicationDevice, side))
            {
                var commandBytes = new byte[] {0x42, i2CEventWaitLocation};
                // The whole four-byte reply goes to AckCheck; bytes 2 and 3 carry the status
                // compared in IsSuccessResponse.
                var returnData = new byte[4];

                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                        $"Sending to 0x{platform.HostI2CBufferedAddress:X} - {{{commandBytes.ToHexString()}}}");
                }

                batch.Send(platform.HostI2CBufferedAddress, commandBytes.ToArray());
                batch.ReceiveWithRetry(platform.HostI2CBufferedAddress, returnData, RetryTimeout);
                batch.Execute();

                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, "Response - {" + returnData.ToHexString() + "}");
                }

                // Both checks must pass. A failed acknowledgement gives false rather than an
                // exception here, and the loop polls again.
                return AckCheck(returnData, commandBytes[0], platform) && IsSuccessResponse(I2CEventWaitSuccessResult, returnData);
            }
        }

        private static bool IsSuccessResponse(IReadOnlyList<byte> waitEventCommand, IReadOnlyList<byte> answer)
        {
            // Example: success result {01, 00} matches a reply of xx xx 01 00 whatever its first
            // two bytes hold, provided AckCheck passed.
            return answer[2] == waitEventCommand[0] && answer[3] == waitEventCommand[1];
        }
    }
}
