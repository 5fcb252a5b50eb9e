/*
 * Sends one event command over I2C to the platform's buffered host address: 0x52, the target
 * location and the operation data, padded to an even length. It then reads a two-byte reply and
 * validates it with AckCheck. Execute only logs and delegates to SendEvent, and a rejected
 * acknowledgement surfaces as a CommunicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class I2CSendEventHiCommandingServiceCommand : I2CHiCommandingServiceCommand
    {
        /// <summary>
        /// Location byte placed second in the command.
        /// </summary>
        private readonly byte i2CSendLocation;
        private readonly IReadOnlyList<byte> operationData;

        private readonly Logger _logger;

        public I2CSendEventHiCommandingServiceCommand(byte i2CSendLocation, IReadOnlyList<byte> operationData)
        {
            this.i2CSendLocation = i2CSendLocation;
            this.operationData = operationData;
            // The null check is applied through the property; the field receives the same
            // reference first, so a null argument throws here before either is used.
            OperationData = this.operationData ?? throw new ArgumentNullException(nameof(operationData));
            _logger = LogManager.GetLogger("Ratatosk.Platforms.HiCommandingService");
        }

        private IReadOnlyList<byte> OperationData { get; }

        public void Execute(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice)
        {
            // Platform is required because its buffered host address is the I2C target.
            if (platform == null) throw new ArgumentNullException(nameof(platform));
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform.Name}, {nameof(communicationDevice)}={communicationDevice?.Name}");            }

            SendEvent(side, platform, communicationDevice);
        }

        private void SendEvent(Side side, IPlatform platform, I2CCommunicationDevice device)
        {
            if (platform == null) throw new ArgumentNullException(nameof(platform));

            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this, $"{nameof(side)}={side}, {nameof(platform)}={platform.Name ?? "unknown"}, communicationDevice={device?.Name ?? "unknown"}, {nameof(i2CSendLocation)}=0x{i2CSendLocation:X}, {nameof(operationData)}={{{operationData.ToHexString()}}}");
            }

            // Command layout: 0x52, the location, then the data bytes unchanged.
            var commandBytes = new byte[] { 0x52, i2CSendLocation }.Concat(OperationData).ToArray();
            // An odd length gets one zero byte appended. Example: three data bytes give 2 + 3 = 5
            // bytes, padded to 6.
            if (commandBytes.Length % 2 != 0) commandBytes = commandBytes.Concat(new[] { (byte)0x0 }).ToArray();

            using (var batch = new I2CCommunicationDeviceBatch(device, side))
            {
                // The acknowledgement reply is two bytes.
                var returnData = new byte[2];

                if (_logger.IsDebugEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                        $"Batch sending to 0x{platform.HostI2CBufferedAddress:X} - {{{commandBytes.ToHexString()}}}");
                }

                batch.Send(platform.HostI2CBufferedAddress, commandBytes);
                batch.ReceiveWithRetry(platform.HostI2CBufferedAddress, returnData, RetryTimeout);
                // Failures raised by Execute itself propagate unwrapped; only the logging and ack
                // check below are wrapped.
                batch.Execute();

                try
                {
                    if (_logger.IsDebugEnabled)
                    {
                        HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                            "Response - {" + returnData.ToHexString() + "}");
                    }

                    // A false result or an exception from AckCheck turns into a CommunicationException.
                    if (!AckCheck(returnData, commandBytes[0], platform))
                        throw new InvalidOperationException("Acknowledgement check failed.");
                }
                catch (Exception e)
                {
                    throw new CommunicationException(side, $"Device did not accept event data: {OperationData.ToHexString()}", e);
                }
            }
        }
    }
}
