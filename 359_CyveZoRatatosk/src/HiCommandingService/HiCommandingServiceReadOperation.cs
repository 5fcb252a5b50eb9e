/*
 * Builds read operations as an ordered list of commands: an I2C send event, an I2C wait event, a
 * BLE execute and, only when withResponse is set, an I2C buffer read. One constructor takes the
 * caller's data callback. The other builds a callback that checks the received bytes against an
 * expected result. Execute holds the device's mutex while the channel's strategy runs the
 * commands, and it returns the collected bytes as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.ResourceManaging;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public class HiCommandingServiceReadOperation : HiCommandingServiceOperation
    {
        /// <summary>
        /// Buffer read target used when a caller gives none; FitInvokeOperation passes the same
        /// value explicitly.
        /// </summary>
        private const byte DefaultBufferTargetId = 0x30;

        protected HiCommandingServiceReadOperation(IReadOnlyList<HiCommandingServiceCommand> commands)
            : base(commands)
        {
            
        }

        public HiCommandingServiceReadOperation(byte i2CSendLocation, byte i2CWaitId, IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid,
            IReadOnlyList<byte> operationData, bool withResponse, Func<IReadOnlyList<byte>, bool> dataCallback, Uuid? bleServiceUuid = null,
            byte bufferTargetId = DefaultBufferTargetId)
            : base(CreateCommandsFromCallback(i2CSendLocation, i2CWaitId, i2CEventWaitSuccessResult,
                characteristicUuid, operationData, withResponse, dataCallback, bleServiceUuid, bufferTargetId))
        {
        }

        /// <summary>
        /// The same caller callback goes to both the BLE execute step and the optional buffer read,
        /// so it judges whichever path returns data.
        /// </summary>
        private static HiCommandingServiceCommand[] CreateCommandsFromCallback(byte i2CSendLocation, byte i2CWaitId,
            IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid, IReadOnlyList<byte> operationData, bool withResponse,
            Func<IReadOnlyList<byte>, bool> dataCallback, Uuid? bleServiceUuid, byte bufferTargetId)
        {
            var commands = new List<HiCommandingServiceCommand>
            {
                new I2CSendEventHiCommandingServiceCommand(i2CSendLocation, operationData),
                new I2CWaitEventHiCommandingServiceCommand(i2CWaitId, i2CEventWaitSuccessResult),
                new BleExecuteHiCommandingServiceCommand(characteristicUuid, bleServiceUuid ?? BleFitCharacteristics.NotifyUuid, operationData,
                    withResponse, dataCallback)
            };
            // The buffer read is added only when a response is wanted; otherwise the sequence ends
            // with the BLE step.
            if (withResponse)
            {
                commands.Add(new I2CReadBufferHiCommandingServiceCommand(bufferTargetId, dataCallback));
            }
            return commands.ToArray();
        }

        public HiCommandingServiceReadOperation(byte i2CSendLocation, byte i2CWaitId,
            IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid, bool withResponse, IReadOnlyList<byte> operationData,
            IReadOnlyList<byte> expectedResult, Uuid? bleServiceUuid = null,
            byte bufferTargetId = DefaultBufferTargetId)
            : base(CreateCommandsFromExpectedResult(i2CSendLocation, i2CWaitId, i2CEventWaitSuccessResult,
                characteristicUuid, operationData, expectedResult, withResponse, bleServiceUuid, bufferTargetId))
        {       
        }

        /// <summary>
        /// Here expectedResult comes before withResponse, the reverse of the public constructor's
        /// order.
        /// </summary>
        private static List<HiCommandingServiceCommand> CreateCommandsFromExpectedResult(byte i2CSendLocation, byte i2CWaitId,
            IReadOnlyList<byte> i2CEventWaitSuccessResult, Uuid characteristicUuid, IReadOnlyList<byte> operationData,
            IReadOnlyList<byte> expectedResult, bool withResponse, Uuid? bleServiceUuid, byte bufferTargetId)
        {
            var commands = new List<HiCommandingServiceCommand>
            {
                new I2CSendEventHiCommandingServiceCommand(i2CSendLocation, operationData),
                new I2CWaitEventHiCommandingServiceCommand(i2CWaitId, i2CEventWaitSuccessResult),
                new BleExecuteHiCommandingServiceCommand(characteristicUuid, bleServiceUuid ?? BleFitCharacteristics.NotifyUuid,
                    operationData,
                    withResponse, CreateDefaultCallback(expectedResult))
            };
            if (withResponse)
            {
                // A second, separate callback is made for the buffer read, but it applies the same
                // comparison.
                commands.Add(new I2CReadBufferHiCommandingServiceCommand(bufferTargetId, CreateDefaultCallback(expectedResult)));
            }
            return commands;
        }

        /// <summary>
        /// The returned check runs its null and length checks only when it is called, not when it
        /// is created. It needs at least 4 expected bytes and 6 data bytes. It passes if data bytes
        /// 2 and 3 equal expected bytes 0 and 1, or if data bytes 4 and 5 equal expected bytes 2
        /// and 3. With expected 01 02 03 04, the data 00 00 01 02 00 00 passes, 00 00 01 09 03 04
        /// passes, and 00 00 01 09 03 09 fails.
        /// </summary>
        protected static Func<IReadOnlyCollection<byte>, bool> CreateDefaultCallback(IReadOnlyList<byte> expectedResult)
        {
            return data =>
            {
                if (data == null) throw new ArgumentNullException(nameof(data));
                if (expectedResult == null) throw new ArgumentNullException(nameof(expectedResult));
                if (Logger.IsTraceEnabled) Logger.Trace(typeof(HiCommandingServiceReadOperation), $"expectedResult={{{expectedResult.ToHexString()}}}");
                if (Logger.IsTraceEnabled) Logger.Trace(typeof(HiCommandingServiceReadOperation), $"data={{{data.ToHexString()}}}");
                if (expectedResult.Count < 4) throw new InvalidOperationException($"Expected result must be at least 4 bytes. It was: {{{expectedResult.ToHexString()}}}");
                if (data.Count < 6) throw new InvalidOperationException($"Data read from HI must be at least 6 bytes. Received: {{{data.ToHexString()}}}");

                // IReadOnlyCollection has no indexer, so the data is copied to an array before it
                // is indexed.
                var dataArray = data.ToArray();
                return (dataArray[2] == expectedResult[0] && dataArray[3] == expectedResult[1]) ||
                       (dataArray[4] == expectedResult[2] && dataArray[5] == expectedResult[3]);
            };
        }

        public virtual byte[] Execute(Channel channel, TimeSpan? timeout = null)
        {
            if (Logger.IsDebugEnabled) Logger.Debug(this, $"Execute: side={channel.Side}, timeout={(timeout == null ? "null" : timeout.Value.TotalMilliseconds.ToString())}");
            // The mutex is named after the channel's device, so operations on the same device run
            // one at a time. The lock is released when the using block ends, even if
            // ExecuteCommand throws.
            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(channel.Device)))
            {
                return channel.GetHiCommandingServiceStrategy().ExecuteCommand(this, channel.Side, timeout ?? _defaultTimeout).ToArray();
            }
        }

        /// <summary>
        /// Read operations wait 30 seconds by default; write operations wait 60.
        /// </summary>
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromSeconds(30);

        // ReSharper disable once InconsistentNaming
        private static readonly Logger Logger = LogManager.GetLogger(HiCommandingServiceLoggingUtilities.LoggerName);
    }
}
