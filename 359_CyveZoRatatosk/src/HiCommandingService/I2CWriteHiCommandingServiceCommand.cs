/*
 * Writes data to a device location over I2C, one command per segment, each sent to the platform's
 * buffered host address and followed by an acknowledgement check. Segments must be assigned before
 * Execute, and WriteCommand sends them in order; RawData is not read here. A rejected
 * acknowledgement throws a CommunicationException, and the remaining segments are not sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using NLog;

namespace CyveZo.Ratatosk.HiCommandingService
{
    internal sealed class I2CWriteHiCommandingServiceCommand : I2CHiCommandingServiceCommand, IWriteHiCommandingServiceOperationCommand
    {
        private readonly byte i2CWriteLocation;
        private readonly Logger _logger;

        public I2CWriteHiCommandingServiceCommand(byte targetId, IReadOnlyList<byte> rawData)
        {
            i2CWriteLocation = targetId;
            _logger = LogManager.GetLogger("Ratatosk.Platforms.HiCommandingService");
            RawData = rawData;
        }

        public IReadOnlyList<byte> RawData { get; }

        /// <summary>
        /// Must be non-null when Execute runs, since WriteCommand iterates it directly.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<byte>> Segments { get; set; }

        public void Execute(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice)
        {
            if (_logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(_logger, this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform?.Name ?? "unknown"}, i2CCommunicationDevice={{{communicationDevice?.Name ?? "unknown"}}}");            }

            WriteCommand(side, platform, communicationDevice);
        }

        private void WriteCommand(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice)
        {
            // Segments go out strictly in list order, each in a separate batch with its own
            // acknowledgement.
            foreach (var segment in this.Segments)
            {
                WriteBufferSegment(side, platform, communicationDevice, segment.Count, segment.ToArray());
            }
        }

        private void WriteBufferSegment(Side side, IPlatform platform, I2CCommunicationDevice communicationDevice, int size, byte[] fittingData)
        {
            if (platform == null) throw new ArgumentNullException(nameof(platform));

            if (_logger.IsTraceEnabled)
            {
                HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                    $"{nameof(side)}={side}, {nameof(platform)}={platform?.Name ?? "unknown"}, {nameof(communicationDevice)}={communicationDevice?.Name ?? "unknown"}, {nameof(size)}={size} bytes, {nameof(fittingData)}={fittingData.ToHexString()}");
            }

            // The length field is the low two bytes of the int from BitConverter in host byte
            // order, so segment lengths above 65535 do not fit it.
            var byteSize = BitConverter.GetBytes(fittingData.Length);
            // Four header bytes plus the data, rounded up to even. Example: 5 data bytes give 4 +
            // 5 = 9, padded to 10, with the last byte left zero by array initialisation.
            var commandLength = 0x4 + size;
            if (commandLength % 2 != 0)
            {
                commandLength = commandLength + 1;
            }

            var commandBytes = new byte[commandLength];
            // Layout: 0x52, the location, a 16-bit length, then the data.
            commandBytes[0] = 0x52;
            commandBytes[1] = i2CWriteLocation;
            commandBytes[2] = byteSize[0];
            commandBytes[3] = byteSize[1];
            // Copies size bytes; WriteCommand passes the segment's own count, so it equals
            // fittingData.Length.
            Buffer.BlockCopy(fittingData, 0, commandBytes, 4, size);

            // The full 20-byte buffer is handed to AckCheck.
            var returnData = new byte[20];
            using (var batch = new I2CCommunicationDeviceBatch(communicationDevice, side))
            {
                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this,
                        $"Sending to 0x{platform.HostI2CBufferedAddress:X} - {{{commandBytes.ToHexString()}}}");
                }

                batch.Send(platform.HostI2CBufferedAddress, commandBytes);
                batch.ReceiveWithRetry(platform.HostI2CBufferedAddress, returnData, RetryTimeout);
                batch.Execute();

                if (_logger.IsTraceEnabled)
                {
                    HiCommandingServiceLoggingUtilities.Trace(_logger, this, "Response: {" + returnData.ToHexString() + "}");
                }

                if (!AckCheck(returnData, commandBytes[0], platform))
                {
                    throw new CommunicationException(side, "Invalid ack (" + returnData.ToHexString() + ") for the command " + commandBytes.ToHexString());
                }
            }
        }
    }
}
