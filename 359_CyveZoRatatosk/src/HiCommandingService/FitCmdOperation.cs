/*
 * Splits a command payload into address-prefixed segments for a write operation with four steps:
 * an I2C write to location 50, an I2C wait on event 50 for the bytes FF FF, an I2C buffer read
 * from 51 that passes its bytes to the status callback, and a BLE write to the command buffer
 * characteristic that also gets the callback. Before the strategy sends anything, the base Execute
 * calls GenerateSegments once for each write step, with that step's raw data.
 */
using System;
using NLog;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public sealed class FitCmdOperation : HiCommandingServiceWriteOperation
    {
        public FitCmdOperation(IReadOnlyList<byte> data, Func<IReadOnlyList<byte>, bool> statusCallback = null)
            : base(new HiCommandingServiceCommand[]
            {
                new I2CWriteHiCommandingServiceCommand(50, data),
                new I2CWaitEventHiCommandingServiceCommand(50, new byte[] { 0xFF, 0xFF }),
                new I2CReadBufferHiCommandingServiceCommand(51, statusCallback),
                new BleWriteHiCommandingServiceCommand(BleFitCharacteristics.CommandBufferUuid, BleFitCharacteristics.NotifyUuid,
                    data, BleFitCharacteristics.CommandBufferExecutionSuccess, statusCallback)
            })
        {         
        }

        /// <summary>
        /// Buffer length in 16-bit words; it is doubled to 256 bytes when the segment addresses are
        /// worked out.
        /// </summary>
        private const short CommandBufferSymWordCount = 128;

        public override IReadOnlyList<byte[]> GenerateSegments(HiCommandingServiceStrategy strategy, Side side, IReadOnlyList<byte> data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            // The null check comes first, so null data raises ArgumentNullException and only an
            // empty list reaches this check.
            if (data.IsNullOrEmpty()) throw new InvalidOperationException("data was empty.");
            if (strategy == null) throw new ArgumentNullException(nameof(strategy));
            if (Logger.IsDebugEnabled) Logger.Debug(this, $"strategy={strategy.GetType().Name}, side={side}, data={data.ToHexString()}");

            // reserve 2 bytes for the command buffer write address and keep an even size
            var maxSendSize = (strategy.GetMaxSendSize(side) - 2) / 2 * 2;

            // Each chunk is an even number of bytes, leaving room for the two address bytes; a
            // send size of 20 gives (20 - 2) / 2 * 2 = 18 payload bytes.
            var dataOffset = 0;
            var dataLength = data.Count;

            var resultList = new List<byte[]>();

            while (dataOffset < dataLength)
            {
                var toCopyCount = dataLength - dataOffset;
                if (toCopyCount > maxSendSize)
                {
                    toCopyCount = maxSendSize;
                }

                var sendData = new List<byte>();

                // Places the payload so that it ends at byte 256 of the buffer. For 40 bytes in
                // 18-byte chunks, the addresses are 216, 234 and 252 and the chunk sizes are 18,
                // 18 and 4.
                ushort addr = (ushort)(CommandBufferSymWordCount * 2 - dataLength + dataOffset);
                // BitConverter writes the address in the machine's byte order, which is
                // little-endian on common platforms.
                sendData.AddRange(BitConverter.GetBytes(addr));
                sendData.AddRange(data.Skip(dataOffset).Take(toCopyCount));
                if (Logger.IsTraceEnabled) Logger.Trace(this, $"Adding segment: {sendData.ToHexString()}");
                resultList.Add(sendData.ToArray());
                dataOffset += toCopyCount;
            }
            return resultList;
        }
    }
}
