/*
 * Splits a RAM write into GATT packets that fit the device's maximum packet data length, then
 * sends them either one by one or as a single batch when the device offers batch writes. Write
 * builds the packets: every packet starts with a 16-bit offset header, the first packet also
 * carries the command, and the final packet is kept apart from the rest. WriteToDevice then picks
 * the transport, and only the final packet (or the batch) can wait for a notification from the
 * device.
 */
namespace CyveZo.Ratatosk.BLEStrategies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Communication;
    using Communication.BLE;
    using Communication.WebLink;
    using NLog;
    using XPlatform.BLE.TALDERIO.Contracts;

    /// <summary>
    /// Holds one device and the timeouts read from configuration at construction, so every write
    /// through an instance uses the same settings.
    /// </summary>
    internal class BleRamStrategy
    {
        private readonly IBluetoothLowEnergyDevice _ble;
        /// <summary>
        /// Timeout for waiting on the notification after the final packet in non-batch mode;
        /// defaults to 20 s for a WebLink device and 10 s otherwise, each under its own setting
        /// name.
        /// </summary>
        private readonly TimeSpan _segmentTimeout;
        /// <summary>
        /// Timeout passed to both batch write calls, whether or not they wait for a notification;
        /// defaults to 50 s.
        /// </summary>
        private readonly TimeSpan _weblinkBatchTimeout;
        private readonly string _ramWriteCharacteristic = BleFitCharacteristics.WriteLargeBufferName;
        private readonly Logger _logger = LogManager.GetLogger("Ratatosk.Ble");

        public BleRamStrategy(IBluetoothLowEnergyDevice device)
        {
            _ble = device ?? throw new ArgumentNullException(nameof(device));

            _segmentTimeout = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Platforms.BLE",
                _ble is WebLink ? "WeblinkFinalProgrammingSegmentTimeout" : "BleFinalProgrammingSegmentTimeout",
                _ble is WebLink ? TimeSpan.FromSeconds(20) : TimeSpan.FromSeconds(10));

            _weblinkBatchTimeout = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Platforms.BLE",
                "WeblinkBatchTimeout",
                TimeSpan.FromSeconds(50));
        }

        /// <summary>
        /// Throws ArgumentException on null or empty command or data; any failure after those
        /// checks is logged and rethrown unchanged.
        /// </summary>
        internal void Write(Side side, byte[] command, byte[] data, bool waitForNotification, int wordSize)
        {
            if (command == null || command.Length == 0)
            {
                throw new ArgumentException("command is null or empty");
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data is null or empty");
            }

            var maxPacketDataLength = _ble.GetMaxGattPacketDataLength(side);
            var minReservedSize = 2 + command.Length;
            // Requires room for at least one even-cut word group in the first packet: (1 +
            // wordSize % 2) * wordSize is 2 for 1-byte, 2 for 2-byte, 6 for 3-byte and 4 for
            // 4-byte words. For example, with wordSize 3 and only 3 bytes free, the even cut would
            // leave a segment of 0 bytes.
            if (maxPacketDataLength < minReservedSize + ((1 + wordSize % 2) * wordSize))
            {
                throw new CommunicationException(side, "Invalid MTU: {0}, should be at least {1} bytes",
                    maxPacketDataLength, minReservedSize + ((1 + wordSize % 2) * wordSize));
            }
            _logger.Debug("I Side({1}), BleRamStrategy: max packet data length is {0}", maxPacketDataLength, side);
            var dataOffset = 0;
            var dataLength = data.Length;
            var packetCounter = 0;
            var isPacketSegmented = false;

            var writeDataSegments = new List<byte[]>();

            var lastWriteDataSegment = new List<byte>();

            try
            {
                while (dataOffset < dataLength)
                {
                    // The two-byte offset header is in every packet, but the command is only in
                    // the first one.
                    var addressWordLength = 2 + (dataOffset == 0 ? command.Length : 0);
                    var availablePacketLength = maxPacketDataLength - addressWordLength;

                    var segmentFlagBits = 0;
                    var segmentSize = dataLength - dataOffset;
                    // Rounds the free space down to whole words. Example: 14 bytes free and
                    // wordSize 3 gives 12; 17 free gives 15, and the next line cuts that to 12.
                    var maxSegmentDataLength = (availablePacketLength / wordSize) * wordSize;
                    // Need to cut maxSegment size on even modulo in case of 16 or 32 bit wide memory spaces
                    maxSegmentDataLength -= (maxSegmentDataLength % 2) * wordSize;

                    // The else branch is taken only when the remaining data fits, so it marks the
                    // final packet, and the loop ends after that pass.
                    if (segmentSize > maxSegmentDataLength)
                    {
                        segmentSize = maxSegmentDataLength;
                    }
                    else
                    {
                        segmentFlagBits = 0x8000;
                        isPacketSegmented = true;
                    }

                    // Example: maxPacketDataLength 20, a 4-byte command, wordSize 2 and 40 data
                    // bytes give packets of 14, 18 and 8 data bytes at offsets 0, 14 and 32; the
                    // last header is 0x8020 because bit 15 marks the final packet.
                    var segmentOffset = dataOffset | segmentFlagBits;

                    // The same list is reused on every pass, so earlier packets are kept only
                    // through the ToArray copies stored in writeDataSegments.
                    lastWriteDataSegment.Clear();

                    // BitConverter writes the header in the machine's byte order.
                    lastWriteDataSegment.AddRange(BitConverter.GetBytes((ushort) segmentOffset));

                    if (dataOffset == 0)
                    {
                        if (_logger.IsTraceEnabled)
                        {
                            _logger.Trace("I Side({1}), BleRamStrategy: send as command {0}", command.ToHexString(), side);
                        }
                        lastWriteDataSegment.AddRange(command);
                    }

                    lastWriteDataSegment.AddRange(data.Skip(dataOffset).Take((int) segmentSize));

                    _logger.Debug("I Side({3}), BleRamStrategy: preparing packet no.{0} with size:{1}, offset:{2} ",
                        packetCounter++, segmentSize, segmentOffset,side);

                    // Only non-final packets go into the list; the final one stays in
                    // lastWriteDataSegment for WriteToDevice to send separately.
                    if (!isPacketSegmented)
                    {
                        writeDataSegments.Add(lastWriteDataSegment.ToArray());
                    }

                    dataOffset += (int) segmentSize;
                }

                WriteToDevice(side, waitForNotification, writeDataSegments, lastWriteDataSegment);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "E BleRamStrategy.Write(Side: {0}): Failed writing data ({1})", side, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Uses batch mode only when the device implements the batch interface and reports that
        /// batch writes are supported; otherwise it falls back to single GATT sends.
        /// </summary>
        private void WriteToDevice(Side side, bool waitForNotification, List<byte[]> writeDataSegments,
            List<byte> lastWriteDataSegment)
        {
            if (_ble is IBluetoothLowEnergyBatchDevice bluetoothLowEnergyBatchDevice &&
                bluetoothLowEnergyBatchDevice.IsWriteBatchSupported)
            {
                WriteBatch(side, waitForNotification, writeDataSegments, lastWriteDataSegment,
                    bluetoothLowEnergyBatchDevice);
                return;
            }

            WriteInSegments(side, waitForNotification, writeDataSegments, lastWriteDataSegment);
        }

        private void WriteBatch(Side side, bool waitForNotification, List<byte[]> writeDataSegments,
            List<byte> lastWriteDataSegment, IBluetoothLowEnergyBatchDevice bluetoothLowEnergyBatchDevice)
        {
            // In batch mode the final packet is appended, so the whole write goes out as one batch
            // call.
            writeDataSegments.Add(lastWriteDataSegment.ToArray());

            if (waitForNotification)
            {
                WriteBatchWithNotification(side, writeDataSegments, bluetoothLowEnergyBatchDevice);
            }
            else
            {
                WriteBatchWithoutNotification(side, writeDataSegments, bluetoothLowEnergyBatchDevice);
            }
        }

        private void WriteInSegments(Side side, bool waitForNotification, List<byte[]> writeDataSegments,
            List<byte> lastWriteDataSegment)
        {
            // Sends the non-final packets in order without waiting for any reply; only the final
            // packet below can wait for the notification.
            writeDataSegments.ForEach(segment =>
            {
                _ble.MonauralGattSend(side, _ramWriteCharacteristic, segment);
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace($"I Side({side}), BleRamStrategy: has sent {segment.ToHexString()}");
                }
            });

            if (waitForNotification)
            {
                WriteSegmentWithNotification(side, lastWriteDataSegment);
            }
            else
            {
                _ble.MonauralGattSend(side, _ramWriteCharacteristic, lastWriteDataSegment.ToArray());
            }
            _logger.Trace($"I Side({side}), BleRamStrategy: has sent {lastWriteDataSegment.ToHexString()}");
        }

        private void WriteSegmentWithNotification(Side side, List<byte> writeDataSegments)
        {
            // Blocks until a notification matching CreateWaitResult arrives on the notify
            // characteristic, or until _segmentTimeout expires.
            _ble.MonauralGattSendAndWait(side, _ramWriteCharacteristic, writeDataSegments.ToArray(),
                BleFitCharacteristics.NotifyName, CreateWaitResult(), (int) _segmentTimeout.TotalMilliseconds);
        }

        private void WriteBatchWithoutNotification(Side side, List<byte[]> writeDataSegments,
            IBluetoothLowEnergyBatchDevice bluetoothLowEnergyBatchDevice)
        {
            bluetoothLowEnergyBatchDevice.GattWriteBatch(side, _ramWriteCharacteristic, writeDataSegments,
                _weblinkBatchTimeout);
            LogWrite(side, writeDataSegments);
        }

        private void WriteBatchWithNotification(Side side, List<byte[]> writeDataSegments,
            IBluetoothLowEnergyBatchDevice bluetoothLowEnergyBatchDevice)
        {
            bluetoothLowEnergyBatchDevice.GattWriteBatchAndAwaitNotification(side, _ramWriteCharacteristic,
                writeDataSegments,
                _weblinkBatchTimeout, BleFitCharacteristics.NotifyName, CreateWaitResult());
            LogWrite(side, writeDataSegments);
        }

        private void LogWrite(Side side, IEnumerable<byte[]> writeDataSegments)
        {
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace($"I Side({side}), BleRamStrategy: has sent {writeDataSegments.SelectMany(d => d).ToHexString()}");
            }
        }

        /// <summary>
        /// Builds a 4-byte notification pattern from the two identifiers followed by two zero
        /// bytes; both the segmented and the batch path wait for this same pattern.
        /// </summary>
        private static byte[] CreateWaitResult()
        {
            return new byte[]
            {
                BleFitCharacteristics.FitEventNotificationMainId, BleFitCharacteristics.FitWriteRamNotifiy, 0,
                0
            };
        }
    }
}
