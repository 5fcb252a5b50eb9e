/*
 * Writes a payload to RAM through three steps: an I2C write to 0x30, an I2C wait on event 0x31,
 * and a BLE write to the large-buffer characteristic that expects a four-byte notification.
 * GenerateSegments cuts the payload into whole-word chunks, each led by a two-byte offset. The
 * first chunk also carries Command, and the last has bit 0x8000 set in its offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public class FitWriteRamOperation : HiCommandingServiceWriteOperation
    {
        public short Command { get; }
        public ushort WordSize { get; }

        public FitWriteRamOperation(IReadOnlyList<byte> data, short command, ushort wordSize)
            : base(new HiCommandingServiceCommand[]
            {
                new I2CWriteHiCommandingServiceCommand(0x30, data),
                new I2CWaitEventHiCommandingServiceCommand(0x31, new byte[2]),
                new BleWriteHiCommandingServiceCommand(BleFitCharacteristics.WriteLargeBufferUuid, BleFitCharacteristics.NotifyUuid, data,
                new byte[] { BleFitCharacteristics.FitEventNotificationMainId, BleFitCharacteristics.FitWriteRamNotifiy, 0x00, 0x00 })
            })
        {
            Command = command;
            WordSize = wordSize;
            if (Logger.IsDebugEnabled) Logger.Debug(this, $"Command={command}, WordSize={WordSize}");
        }

        public override IReadOnlyList<byte[]> GenerateSegments(HiCommandingServiceStrategy strategy, Side side, IReadOnlyList<byte> data)
        {
            if (strategy == null) throw new ArgumentNullException(nameof(strategy));
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (Logger.IsDebugEnabled) Logger.Debug(this, $"strategy={strategy.GetType().Name}, side={side}, data={{{data.ToHexString()}}}");

            var commandData = BitConverter.GetBytes(Command);
            var maxSendSize = strategy.GetMaxSendSize(side);

            var dataOffset = 0;
            var dataLength = data.Count;

            var resultList = new List<byte[]>();
            // A single list is reused for every segment; ToArray copies it before Clear empties it
            // for the next one.
            var sendData = new List<byte>();

            // Empty data never enters the loop, so the result is an empty list.
            while (dataOffset < dataLength)
            {
                // The header is the two offset bytes, plus the two Command bytes on the first
                // segment only.
                var currentOffsetLength = 2 + (dataOffset == 0 ? commandData.Length : 0);
                var canFitMaxInPacket = maxSendSize - currentOffsetLength;

                var burstContinue = 0;
                var toCopyCount = (dataLength - dataOffset);
                    
                var maxInPacketTaken = canFitMaxInPacket / WordSize * WordSize;
                   
                // At send size 20 and WordSize 2, the first segment holds 16 bytes and later ones
                // hold 18. At WordSize 3, 16 rounds down to 15; 15 is odd, so one more word is
                // removed, leaving 12.
                maxInPacketTaken = maxInPacketTaken - maxInPacketTaken % 2 * WordSize;
                if (toCopyCount > maxInPacketTaken)
                {
                    // No burst support
                    toCopyCount = maxInPacketTaken;
                }
                else
                {
                    // The rest fits, so this is the final segment. With 30 bytes, send size 20 and
                    // WordSize 2, the offsets are 0x0000 for 16 bytes and 0x8010 for the last 14.
                    burstContinue = 0x8000;
                }

                var addr1 = dataOffset | burstContinue;
                sendData.Clear();
                sendData.AddRange(BitConverter.GetBytes((ushort)addr1));
                if (dataOffset == 0)
                {
                    sendData.AddRange(commandData);
                }

                sendData.AddRange(data.Skip(dataOffset).Take(toCopyCount));
                if (Logger.IsTraceEnabled) Logger.Trace(this, $"Adding segment: {{{sendData.ToHexString()}}}");
                resultList.Add(sendData.ToArray());
                dataOffset += toCopyCount;
            }
            return resultList;
        }
    }
}
