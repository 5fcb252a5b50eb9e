/*
 * Runs a device firmware update over a channel and moves the device into and out of update mode.
 * UpdateFlash writes the certificate, then each image chunk in order, asks the device to check the
 * image against the certificate, and finally resets it. Every step branches on whether the
 * channel's protocol carries the Ble flag. On BLE, data is split into GATT packets and the last
 * packet waits for a notification. Otherwise, data goes into variables of the DFU firmware and the
 * device's update status variable is polled until it reports the expected value.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using System;
    using System.Linq;
    using FirmwareHelpers;
    using NLog;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Device Flash Updater component, containing BLE and I2C implementation for DFU
    /// </summary>
    public class DeviceFlashUpdater : BlackboardComponent
    {
        /// <summary>
        /// Timeout in milliseconds, shared by status polling and by every awaited BLE write in this
        /// class.
        /// </summary>
        private static readonly int deviceFlashUpdateTimeOut;
        private static readonly Logger Logger;
        private const string CertificateBuffer = "certbuf";
        private const string CertDataByteCount = "CertDataByteCount";
        private const string ImageBuffer = "imageBuf";
        private const string ImageDataByteCount = "ImageDataByteCount";
        private const string OsWlImageUpdated = "osWlImageUpdated";
        private const string DfuUpdateStatus = "dfuUpdateStatus";
        private const string DfuModeFlag = "DFUModeFlag";
        private const string OsDfuCodeSlot = "OsDFUCodeSlot";
        private const short DfuNotifyNextData = 1;
        private const short DfuStatusAllCheckPassed = 14;
        private const short DfuCmdUpdateComplete = 2;
        private const short DfuCmdRestart = 3;

        static DeviceFlashUpdater()
        {
            // Defaults to 20000 ms. A configured DeviceFlashUpdateTimeOut replaces it only when
            // positive, and if reading the settings throws, the exception is swallowed and the
            // default stays.
            deviceFlashUpdateTimeOut = 20000;
            Logger = LogManager.GetLogger("Ratatosk.Dfu");

            try
            {
                var settings = RatatoskConfiguration.GetSettings();
                if (settings.ContainsKey("DeviceFlashUpdateTimeOut") && settings.Value<int>("DeviceFlashUpdateTimeOut") > 0)
                {
                    deviceFlashUpdateTimeOut = settings.Value<int>("DeviceFlashUpdateTimeOut");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets DFU firmware firmware
        /// </summary>
        public Firmware DfuFirmware
        {
            get
            {
                // Looked up on every access rather than cached: the first layout item that is a
                // FirmwareItem named OsDFUCodeSlot. All non-BLE data writes and status reads go
                // through here, so a layout without that slot makes them throw.
                var firmwareItem = Blackboard.StorageLayout.LayoutItems.Values
                    .FirstOrDefault(p => p is FirmwareItem && p.DisplayName == OsDfuCodeSlot) as FirmwareItem;

                if (firmwareItem == null)
                {
                    throw new BlackboardException("Missing the OsDFUCodeSlot in the storage layout");
                }

                return firmwareItem.Firmware;
            }
        }

        /// <summary>
        /// Updates the flash
        /// </summary>
        /// <param name="channel">The channel</param>
        /// <param name="package">Package containing the chunks</param>
        public void UpdateFlash(Channel channel, DeviceUpdatePackage package)
        {
            // On the non-BLE path each write waits for the device status and throws on an error
            // status or a timeout, so a failed step stops the update before the check and the
            // reset.
            this.WriteCertificate(channel, package.CertificateChunk);
            Logger.Trace("I Certificate is written.");

            var chuckindex = 1;
            foreach (var chunk in package.Chunks)
            {
                this.WriteChunk(channel, chunk);
                Logger.Trace($"I No. {chuckindex++} chunk is written.");
            }

            Logger.Trace("I All chunks are written.");

            this.CheckImageAgainstCertificate(channel);
            Logger.Trace("I DFU is done");

            this.ResetDevice(channel);
            Logger.Trace("I Device is reset after the DFU");
        }

        private void ResetDevice(Channel channel)
        {
            // Over BLE a single restart command is written to the DFU command characteristic. Over
            // other links the DFU mode flag is cleared first and the device is then booted
            // normally.
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                channel.WriteGatt(XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuCommand, BitConverter.GetBytes(DfuCmdRestart));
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
                this.BleWrite(channel, XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuCertificateWrite, certificate.Data, new byte[] { 0x20, 0x00, 0x01, 0x00 });
            }
            else
            {
                // Writes the certificate as 16-bit words into certbuf, publishes its byte count in
                // CertDataByteCount, and waits until the status equals DfuNotifyNextData.
                this.WriteData(channel, CertificateBuffer, certificate.Data.GetInt16Array(), CertDataByteCount, DfuNotifyNextData);
            }
        }

        private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                this.BleWrite(channel, XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuFlashWrite, chunk.Data, new byte[] { 0x20, 0x00, 0x01, 0x00 });
            }
            else
            {
                // Same sequence as the certificate, with imageBuf and ImageDataByteCount, repeated
                // once per chunk.
                this.WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, DfuNotifyNextData);
            }
        }

        private void CheckImageAgainstCertificate(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                channel.WriteGattAndAwait(
                    XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuCommand, 
                    BitConverter.GetBytes(DfuCmdUpdateComplete),
                    XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuNotify,
                    new byte[] { 0x20, 0x00, 0x0E, 0x00 },
                    deviceFlashUpdateTimeOut);
            }
            else
            {
                // Status is cleared before the flag is set, so polling starts from zero. The
                // three-argument WriteData writes no byte count here, and the wait expects
                // DfuStatusAllCheckPassed.
                this.ClearUpdateStatus(channel);
                this.WriteData(channel, OsWlImageUpdated, new short[] { 1 });
                this.WaitForDone(channel, DfuStatusAllCheckPassed, OsWlImageUpdated);
            }
        }

        private void WriteData(Channel channel, string target, short[] data)
        {
            var symbol = this.DfuFirmware.Variables[target];
            // An array variable receives the whole word array, while a scalar receives only the
            // first element; an empty array makes First throw InvalidOperationException.
            if (symbol.Type is ArraySymbolType)
            {
                symbol.Value = data.ToArray();
            }
            else
            {
                symbol.Value = data.First();
            }

            Logger.Trace($"I Writing data to the symbol {target}:");
            Logger.Trace($"I {ArrayStringSerializer<byte>.ToString(data.SelectMany(BitConverter.GetBytes).ToArray())}");
            symbol.Write(channel);
        }

        private void WriteData(Channel channel, string target, short[] data, string notification)
        {
            this.WriteData(channel, target, data);
            // Clearing the status after the data is in place and before the byte count is written
            // means a nonzero value polled afterwards was set after this step began, not left over
            // from the previous one.
            this.ClearUpdateStatus(channel);
            // The count is in bytes, so 64 words give 128.
            this.WriteData(channel, notification, new[] { (short)(data.Count() * 2) });
        }

        private void WriteData(Channel channel, string target, short[] data, string notification, short expectedStatus)
        {
            this.WriteData(channel, target, data, notification);
            this.WaitForDone(channel, expectedStatus, target);
        }

        private void WaitForDone(Channel channel, short expectedStatus, string target)
        {
            // Polls about every 10 ms. The expected value returns, zero keeps polling, and any
            // other value throws at once. The status is read at least once, and the deadline is
            // checked after each sleep; with 20000 ms that allows at most about 2000 polls.
            var beginDate = DateTime.Now;
            TimeSpan timPassed;
            do
            {
                var currentStatus = this.ReadUpdateStatus(channel);
                if (currentStatus == expectedStatus)
                {
                    return;
                }

                if (currentStatus != 0)
                {
                    throw new BlackboardException(string.Format("Error status \"{0}\" detected while writing \"{1}\". Expected status \"{2}\".", currentStatus, target, expectedStatus));
                }

                System.Threading.Thread.Sleep(10);
                timPassed = DateTime.Now - beginDate;
            }
            while (timPassed.TotalMilliseconds <= deviceFlashUpdateTimeOut);

            throw new BlackboardException($"Timeout of writing \"{target}\".");
        }

        private short ReadUpdateStatus(Channel channel)
        {
            var symbol = this.DfuFirmware.Variables[DfuUpdateStatus];
            // Reads from the device before taking Value, so each poll sees the current status and
            // not the last value written.
            symbol.Read(channel);
            return (short)symbol.Value;
        }

        private void ClearUpdateStatus(Channel channel)
        {
            this.WriteData(channel, DfuUpdateStatus, new short[] { 0 });
        }

        /// <summary>
        /// Boots the device into DFU mode
        /// </summary>
        /// <param name="channel">The channel</param>
        public void BootIntoDfuMode(Channel channel)
        {
            // The flag is written over the same protocol branch before the boot, so it is already
            // set when the device starts in DFU mode.
            this.SetDfuModeFlag(channel, true);
            channel.Boot(BootType.DfuMode);
            Logger.Trace("I Booted into the DFU mode.");
        }

        private void SetDfuModeFlag(Channel channel, bool enable)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                this.BleSetDfuModeFlag(channel, enable);
                return;
            }

            this.I2CSetDfuModeFlag(channel, enable);
        }

        private void I2CSetDfuModeFlag(Channel channel, bool enable)
        {
            // Takes the first FixedSizeLayoutItem named DFUModeFlag; a missing item throws before
            // anything is written.
            var storageLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                    .FirstOrDefault(p => p is FixedSizeLayoutItem && p.DisplayName == DfuModeFlag);

            if (storageLayoutItem == null)
            {
                throw new BlackboardException("Missing the DFUModelFlag in the layout");
            }

            // Places the four bytes of the int 1 or 0, in machine byte order, at offset 0 of the
            // item, then writes the item to the device.
            storageLayoutItem.SetRange(0, BitConverter.GetBytes(enable ? 1 : 0));
            storageLayoutItem.Write(channel);
        }

        private void BleSetDfuModeFlag(Channel channel, bool enable)
        {
            channel.WriteGattLargeBuffer(XPlatform.BLE.TALDERIO.Contracts.BleFitCharacteristics.FitDfuModeFlagCommit, BitConverter.GetBytes(enable ? 1 : 0));
        }

        private void BleWrite(Channel channel, string gattCharacteristic, byte[] data, byte[] expectedValues)
        {
            var maxPacketSize = channel.GetMaxGattPacketDataLength();
            // A maximum of 0 or 1 cannot hold one 16-bit word, so it is rejected.
            if (maxPacketSize <= 1)
            {
                throw new PlatformException(string.Format("Invalid MTU: {0}", maxPacketSize));
            }

            // Rounded down to an even size, for example 243 becomes 242, so every packet but the
            // last is even-sized and each starts at an even offset.
            maxPacketSize = (maxPacketSize / 2) * 2;
            Logger.Trace("I Max payload is:" + maxPacketSize.ToString());
            var beginRange = 0;
            var packetNumber = data.Length;
            var packetCount = 0;
            var isLastPacket = false;
            // packetNumber is the total byte count. For example, 500 bytes with a 242-byte maximum
            // are sent as 242 and 242 through WriteGatt, then the last 16 through
            // WriteGattAndAwait, after which the loop breaks. Data that fits in one packet is sent
            // only as the awaited last packet, and empty data sends nothing and waits for nothing.
            while (beginRange < packetNumber)
            {
                var packetSize = packetNumber - beginRange;
                if (packetSize > maxPacketSize)
                {
                    packetSize = maxPacketSize;
                }
                else
                {
                    isLastPacket = true;
                }

                var packet = new System.Collections.Generic.List<byte>();
                packet.AddRange(data.Skip(beginRange).Take(packetSize));

                Logger.Trace("I Sending the packet no.{0} with size:{1}", packetCount++, packetSize);
                Logger.Trace("I " + ArrayStringSerializer<byte>.ToString(packet.ToArray()));

                if (!isLastPacket)
                {
                    channel.WriteGatt(gattCharacteristic, packet.ToArray());
                }
                else
                {
                    channel.WriteGattAndAwait(gattCharacteristic, packet.ToArray(), XPlatform.BLE.TALDERIO.Contracts.BleDfuCharacteristics.DfuNotify, expectedValues, deviceFlashUpdateTimeOut);
                    break;
                }

                beginRange += packetSize;
            }
        }
    }
}
