/*
 * Builds the concrete commanding-service command objects, three I2C kinds and one BLE write, and
 * returns each as the common base HiCommandingServiceCommand. Each method logs its arguments at
 * debug level and passes them unchanged to the matching constructor, so callers never name the
 * concrete types.
 */
using System;
using System.Collections.Generic;
using NLog;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public static class ServiceCommandFactory
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(LoggingKeys.HiCommandingServiceLogKey);

        /// <summary>
        /// The hex formatting of rawData happens only inside the IsDebugEnabled check, so it costs
        /// nothing when debug logging is off.
        /// </summary>
        public static HiCommandingServiceCommand CreateI2CWriteHiCommandingServiceCommand(byte targetId, IReadOnlyList<byte> rawData)
        {
            if (Logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, typeof(ServiceCommandFactory),
                    $"targetId=0x{targetId:X}, rawData={{{rawData.ToHexString()}}}");
            }

            return new I2CWriteHiCommandingServiceCommand(targetId, rawData);
        }

        /// <summary>
        /// The expected success bytes are stored by the command unchanged; this method compares
        /// nothing.
        /// </summary>
        public static HiCommandingServiceCommand CreateI2CWaitEventHiCommandingServiceCommand(byte targetId, IReadOnlyList<byte> i2CEventWaitSuccessResult)
        {
            if (Logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, typeof(ServiceCommandFactory),
                    $"targetId=0x{targetId:X}, i2CEventWaitSuccessResult={{{i2CEventWaitSuccessResult.ToHexString()}}}");
            }

            return new I2CWaitEventHiCommandingServiceCommand(targetId, i2CEventWaitSuccessResult);
        }

        /// <summary>
        /// statusCallback is handed to the command; the factory never invokes it.
        /// </summary>
        public static HiCommandingServiceCommand CreateI2CReadBufferHiCommandingServiceCommand(byte targetId, Func<IReadOnlyList<byte>, bool> statusCallback)
        {
            if (Logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, typeof(ServiceCommandFactory),
                    $"targetId=0x{targetId:X}");
            }
           
            return new I2CReadBufferHiCommandingServiceCommand(targetId, statusCallback);
        }

        /// <summary>
        /// Unlike the I2C methods, this command is addressed by write and notification UUIDs
        /// instead of a target id, and its callback takes a byte array rather than a read-only
        /// list.
        /// </summary>
        public static HiCommandingServiceCommand CreateBleWriteHiCommandingServiceCommand(Uuid writeUuid, Uuid notificationUuid, IReadOnlyList<byte> rawData, IReadOnlyList<byte> successStatus, Func<byte[], bool> statusCallback)
        {
            if (Logger.IsDebugEnabled)
            {
                HiCommandingServiceLoggingUtilities.Debug(Logger, typeof(ServiceCommandFactory),
                    $"writeUuid={writeUuid}, notificationUuid={notificationUuid}, rawData={{{rawData}}}, successStatus={successStatus}");
            }
           
            return new BleWriteHiCommandingServiceCommand(writeUuid, notificationUuid, rawData, successStatus, statusCallback);
        }
    }
}
