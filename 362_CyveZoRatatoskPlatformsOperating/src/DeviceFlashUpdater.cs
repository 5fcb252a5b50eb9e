/*
 * Drives a device firmware update and chooses a path at each step by whether the channel's current
 * protocol has the Ble flag. BootIntoDfuMode sets a DFU mode flag and reboots into DFU mode.
 * UpdateFlash then sends the certificate, then each image chunk in package order, asks the device
 * to check the image against the certificate, and resets it. Over BLE, data goes to GATT
 * characteristics in packets sized to the link, and the last packet waits for a notification.
 * Otherwise, data is written into variables of the DFU firmware found in the storage layout, and a
 * status variable is polled. Every wait shares one timeout in milliseconds.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using NLog;
    using CyveZo.Algorithm.Dooku1;
    using static CyveZo.Algorithm.Core.ArrayExt;
    using CyveZo.Ratatosk.FirmwareHelpers;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;
    using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

    public class DeviceFlashUpdater : BlackboardComponent
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Dfu");

        /// <summary>
        /// Used both as the polling limit in WaitForDone and as the wait passed to the BLE await
        /// calls.
        /// </summary>
        private static readonly int DeviceFlashUpdateTimeOut;

        private const string CertificateBuffer = "certbuf";

        private const string CertDataByteCount = "CertDataByteCount";

        private const string ImageBuffer = "imageBuf";

        private const string ImageDataByteCount = "ImageDataByteCount";

        private const string OsWlImageUpdated = "osWlImageUpdated";

        private const string DfuUpdateStatus = "dfuUpdateStatus";

        private const string DfuModeFlag = "DfuModeFlag";

        // This needs to align with the DFU firmware's "codeSlot" variable.
        private const string OsDfuCodeSlot = "DfuDspCodeSlot";

        /// <summary>
        /// Serves two roles: it is the status the device reports after taking a buffer, and it is
        /// the value written to osWlImageUpdated to start the final check.
        /// </summary>
        private const short DfuNotifyNextData = 1;

        // These needs to align with "DfuStatusError" and "DfuStatusAllCheckPassed" enum in
        // DeviceUpdate\Dfu\DfuCodeFrame.h
        private const short DfuStatusAllCheckPassed = 14;

        // These needs to align with the #define in DeviceUpdate\Dfu\DfuCode.cpp
        // "#define DFU_CMD_UPDATE_COMPLETE"
        private const short DfuCmdUpdateComplete = 2;

        // These needs to align with the #define in DeviceUpdate\Dfu\DfuCode.cpp
        // "#define DFU_CMD_RESTART"
        private const short DfuCmdRestart = 3;

        static DeviceFlashUpdater()
        {
            // The default is 20000 ms. Only a positive integer setting replaces it, and any
            // failure while reading the settings keeps the default.
            DeviceFlashUpdateTimeOut = 20000;
            try
            {
                // This is for troubleshooting
                var ratSettings = RatatoskConfiguration.GetSettings();
                if (ratSettings.ContainsKey("DeviceFlashUpdateTimeOut") &&
                    ratSettings.Value<int>("DeviceFlashUpdateTimeOut") > 0)
                {
                    DeviceFlashUpdateTimeOut = ratSettings.Value<int>("DeviceFlashUpdateTimeOut");
                }
            }
            catch
            {
                // intentionally empty
            }
        }

        public Firmware DfuFirmware
        {
            get
            {
                // The layout is searched on every access. On the I2C path, each WriteData and each
                // status read looks the slot up again, and each lookup throws if the slot is
                // missing.
                var item =
                    this.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(
                        p => p is FirmwareItem && p.DisplayName == OsDfuCodeSlot) as FirmwareItem;
                if (item == null)
                {
                    throw new BlackboardException("Missing the OsDFUCodeSlot in the storage layout");
                }

                return item.Firmware;
            }
        }

        /// <summary>
        /// Steps run in a fixed order: certificate, chunks, image check, then reset. The non-BLE
        /// writes throw on an error status or a timeout, which stops the later steps.
        /// </summary>
        public void UpdateFlash(Channel channel, DeviceUpdatePackage package)
        {
            this.WriteCertificate(channel, package.CertificateChunk);
            Logger.Trace("I Certificate is written.");

            var chunkCount = 1;
            foreach (var chunk in package.Chunks)
            {
                this.WriteChunk(channel, chunk);
                // The post-increment makes the first logged chunk number 1.
                Logger.Trace("I No. {0} chunk is written.", chunkCount++);
            }

            Logger.Trace("I All chunks are written.");

            this.CheckImageAgainstCertificate(channel);
            Logger.Trace("I DFU is done");

            this.ResetDevice(channel);
            Logger.Trace("I Device is reset after the DFU");
        }

        private void ResetDevice(Channel channel)
        {
            // For DSP (I2C)
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // No need to await the acknowledgment as the restart terminates the communication to FIT
                channel.WriteGatt(BleDfuCharacteristics.DfuCommand, BitConverter.GetBytes(DfuCmdRestart));
            }
            else
            {
                this.I2CSetDfuModeFlag(channel, false);
                channel.Boot(BootType.Normal);
            }
        }

        private void WriteCertificate(Channel channel, DeviceUpdateChunk certificate)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // For BT DFU, the following values are default and are not user configurable
                // -- DataLen, 32 bytes
                // -- DfuDataMemoryType, DFU memory is on Cerbero
                // -- DataUsage0, Dedicated to the cbvdr[] buffer in download.h
                // -- DataUsage1, Used with DataUsage0 to denote the size. Cerbero 1: 32 bytes
                // Ref: Da_state_hearproc_Communication_Policy.pdf
                BleWrite(channel, BleDfuCharacteristics.DfuCertificateWrite, certificate.Data, new byte[] { 32, 0, 1, 0 });
            }
            else
            {
                // The certificate bytes become shorts. The writer fills certbuf, stores the byte
                // count in CertDataByteCount, and waits for status DfuNotifyNextData.
                this.WriteData(channel, CertificateBuffer, certificate.Data.GetInt16Array(), CertDataByteCount, DfuNotifyNextData);
            }
        }

        private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // For BT DFU, the following values are default and are not user configurable
                // -- DataLen, 32 bytes
                // -- DfuDataMemoryType, DFU memory is on Cerbero
                // -- DataUsage0, Dedicated to the dwbuf[] buffer in flash.h
                // -- DataUsage1, Used with DataUsage0 to denote the size. Cerbero 1: 32 bytes
                // Ref: Da_state_hearproc_Communication_Policy.pdf
                BleWrite(channel, BleDfuCharacteristics.DfuFlashWrite, chunk.Data, new byte[] { 32, 0, 1, 0 });
            }
            else
            {
                this.WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, DfuNotifyNextData);
            }
        }

        private void CheckImageAgainstCertificate(Channel channel)
        {
            // Over BLE, the device must answer on DfuNotify with 32, 0, DfuStatusAllCheckPassed, 0
            // within the timeout.
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // This command doesn't return until after completion or timed out
                // Assuming the check takes 8.45s to complete per SVN-175 in 2011, push the time-out for BT DFU to 20s.
                channel.WriteGattAndAwait(
                    BleDfuCharacteristics.DfuCommand,
                    BitConverter.GetBytes(DfuCmdUpdateComplete),
                    BleDfuCharacteristics.DfuNotify,
                    new byte[] { 32, 0, (byte)DfuStatusAllCheckPassed, 0 },
                    DeviceFlashUpdateTimeOut);
            }
            else
            {
                // Clearing first matters because the last chunk left status 1. WaitForDone would
                // read that non-zero, unexpected value and throw before the device could report
                // 14.
                this.ClearUpdateStatus(channel);
                this.WriteData(channel, OsWlImageUpdated, new[] { DfuNotifyNextData });
                this.WaitForDone(channel, DfuStatusAllCheckPassed, OsWlImageUpdated);
            }
        }

        private void WriteData(Channel channel, string target, IEnumerable<short> data)
        {
            // Each call resolves the symbol by name from the current DFU firmware's variable
            // table.
            var variableSymbol = this.DfuFirmware.Variables[target];
            var dataArray = data as short[] ?? data.ToArray();
            // An array symbol takes the whole array. A scalar symbol takes only the first element,
            // so empty data for a scalar throws from First().
            if (variableSymbol.Type is ArraySymbolType)
            {
                variableSymbol.Value = dataArray;
            }
            else
            {
                variableSymbol.Value = dataArray.First();
            }

            Logger.Trace("I Writing data to the symbol {0}:", target);
            Logger.Trace(
                "I " + ArrayStringSerializer<byte>.ToString(
                    dataArray.SelectMany(BitConverter.GetBytes).ToArray()));

            variableSymbol.Write(channel);
        }

        /// <summary>
        /// The status is cleared after the data is written and before the byte count is written, so
        /// the next status read reflects this transfer. For example, 16 shorts give a count of 32.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification)
        {
            var dataArray = data as short[] ?? data.ToArray();
            this.WriteData(channel, target, dataArray);
            this.ClearUpdateStatus(channel);

            // Set notification to num-of-bytes wrote
            this.WriteData(channel, notification, new[] { (short)(dataArray.Length * 2) });
        }

        /// <summary>
        /// The error and timeout messages name the data target, not the byte-count variable.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification, short expectedStatus)
        {
            this.WriteData(channel, target, data, notification);
            this.WaitForDone(channel, expectedStatus, target);
        }

        /// <summary>
        /// Polls about every 10 ms. A value of 0 means the device is still working, the expected
        /// value returns, and any other value throws at once. The limit uses wall-clock time, so
        /// the loop can run slightly past the timeout before it throws.
        /// </summary>
        private void WaitForDone(Channel channel, short expectedStatus, string target)
        {
            var start = DateTime.Now;
            short updateStatus;
            do
            {
                updateStatus = this.ReadUpdateStatus(channel);
                if (updateStatus == expectedStatus)
                {
                    return;
                }
                else if(updateStatus != 0)
                {
                    throw new BlackboardException(
                        string.Format(
                            "Error status \"{0}\" detected while writing \"{1}\". Expected status \"{2}\".",
                            updateStatus,
                            target,
                            expectedStatus));
                }

                Thread.Sleep(10);
            }
            while ((DateTime.Now - start).TotalMilliseconds <= DeviceFlashUpdateTimeOut);

            throw new BlackboardException(string.Format("Timeout of writing \"{0}\".", target));
        }

        private short ReadUpdateStatus(Channel channel)
        {
            var updateStatus = this.DfuFirmware.Variables[DfuUpdateStatus];
            updateStatus.Read(channel);
            return (short)updateStatus.Value;
        }

        private void ClearUpdateStatus(Channel channel)
        {
            this.WriteData(channel, DfuUpdateStatus, new short[] { 0 });
        }

        public void BootIntoDfuMode(Channel channel)
        {
            // The flag is written before the reboot so that the DFU mode boot happens with the
            // flag already set.
            this.SetDfuModeFlag(channel, true);

            channel.Boot(BootType.DfuMode);
            Logger.Trace("I Booted into the DFU mode.");
        }

        private void SetDfuModeFlag(Channel channel, bool enable)
        {
            // For DSP (I2C)
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                BleSetDfuModeFlag(channel, enable);
            }
            else
            {
                this.I2CSetDfuModeFlag(channel, enable);
            }
        }

        private void I2CSetDfuModeFlag(Channel channel, bool enable)
        {
            // Unlike the radio flag lookup, `is` also accepts subclasses of FixedSizeLayoutItem. A
            // missing item throws instead of being skipped.
            var dfuModeFlagItem = this.Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(
                p => p is FixedSizeLayoutItem && p.DisplayName == DfuModeFlag);

            if (dfuModeFlagItem == null)
            {
                throw new BlackboardException("Missing the DFUModelFlag in the layout");
            }

            // GetBytes of an int writes four bytes here, 1 or 0.
            dfuModeFlagItem.SetRange(0, BitConverter.GetBytes(enable ? 1 : 0));
            dfuModeFlagItem.Write(channel);
        }

        private static void BleSetDfuModeFlag(Channel channel, bool enable)
        {
            // For BT DFU
            // FitDfuModeFlagCommit doesn't return until after completion or timed out
            channel.WriteGattLargeBuffer(
                BleFitCharacteristics.FitDfuModeFlagCommit,
                BitConverter.GetBytes(enable ? 1 : 0));
        }

        /// <summary>
        /// Splits data into packets of at most the link's payload size, rounded down to an even
        /// number. For example, a size of 21 becomes 20, and 50 bytes then go as 20, 20 and 10.
        /// Only the last packet waits for expectedValues on DfuNotify. Empty data sends nothing and
        /// awaits nothing.
        /// </summary>
        private static void BleWrite(Channel channel, string gattCharacteristic, byte[] data, byte[] expectedValues)
        {
            var probeMaxGattPacketDataLength = channel.GetMaxGattPacketDataLength();
            // A size of 0 or 1 would round down to 0, which would give zero-length packets.
            if (probeMaxGattPacketDataLength <= 1)
            {
                throw new PlatformException(string.Format("Invalid MTU: {0}", probeMaxGattPacketDataLength));
            }

            // ensure evenness to prevent misalignment when extracting bytes from the original data stream
            probeMaxGattPacketDataLength = (probeMaxGattPacketDataLength / 2) * 2;
            Logger.Trace("I Max payload is:" + probeMaxGattPacketDataLength);

            var startIndex = 0;
            // Despite its name, bytesLeft holds the total length and never shrinks. The remaining
            // count is bytesLeft minus startIndex.
            var bytesLeft = data.Length;
            var packetNumber = 0;
            var done = false;
            while (startIndex < bytesLeft)
            {
                var bytesInPacket = bytesLeft - startIndex;
                if (bytesInPacket > probeMaxGattPacketDataLength)
                {
                    // chop off the remainder that fits within a notification
                    bytesInPacket = probeMaxGattPacketDataLength;
                }
                else
                {
                    // An exact fit also ends the loop. With 40 bytes and a limit of 20, the second
                    // packet is 20 bytes and is the awaited one.
                    done = true;
                }

                var packet = new List<byte>();
                packet.AddRange(data.SubArray(startIndex, bytesInPacket));
                Logger.Trace("I Sending the packet no.{0} with size:{1}", packetNumber++, bytesInPacket);
                Logger.Trace("I " + ArrayStringSerializer<byte>.ToString(packet.ToArray()));

                if (!done)
                {
                    channel.WriteGatt(gattCharacteristic, packet.ToArray());
                }
                else
                {
                    // This command doesn't return until after completion or timed out
                    channel.WriteGattAndAwait(gattCharacteristic, packet.ToArray(), BleDfuCharacteristics.DfuNotify, expectedValues, DeviceFlashUpdateTimeOut);
                    break;
                }

                startIndex += bytesInPacket;
            }
        }
    }
}
