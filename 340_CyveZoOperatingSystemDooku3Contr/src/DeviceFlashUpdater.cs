/*
 * Runs a device firmware update over a channel, sending it either as BLE GATT writes or as writes
 * to named variables of a DFU firmware image, depending on the channel's current protocol.
 * UpdateFlash writes the certificate, then each image chunk in order, then has the device check
 * the image against the certificate, and finally restarts it. BootIntoDfuMode is a separate public
 * step that sets the boot-mode flag and boots into DFU mode. On the non-BLE path every handshake
 * shares the dfuUpdateStatus variable: clear it, write data and a byte count, then poll until the
 * expected status appears. One static timeout bounds every wait and BLE await.
 */
using NLog;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Hybrid.Dooku3.Controls.Shared;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class DeviceFlashUpdater : BlackboardComponent
    {
        /// <summary>
        /// Variable names in the DFU firmware and display names of storage layout items, looked up
        /// by exact name; OsDfuCodeSlot holds "DfuDspCodeSlot".
        /// </summary>
        private const string CertificateBuffer = "certbuf";
        private const string CertDataByteCount = "CertDataByteCount";
        private const string ImageBuffer = "imageBuf";
        private const string ImageDataByteCount = "ImageDataByteCount";
        private const string OsWlImageUpdated = "osWlImageUpdated";
        private const string DfuUpdateStatus = "dfuUpdateStatus";
        private const string BootModeFlag = "BootModeFlag";
        private const string OsDfuCodeSlot = "DfuDspCodeSlot";
        /// <summary>
        /// DfuNotifyNextData is the status expected after each certificate or chunk write, and
        /// DfuStatusAllCheckPassed the status expected after the image check; the Cmd codes go over
        /// BLE as the two bytes BitConverter yields for a short.
        /// </summary>
        private const short DfuNotifyNextData = 0x01;
        private const short DfuStatusAllCheckPassed = 0x0E;
        private const short DfuCmdUpdateComplete = 0x02;
        private const short DfuCmdRestart = 0x03;
        /// <summary>
        /// Milliseconds; used both by WaitForDone polling and by every WriteGattAndAwait call.
        /// </summary>
        private static readonly int DeviceFlashUpdateTimeOut;
        private static readonly Logger Logger;

        /// <summary>
        /// Defaults to 20000 ms and takes the "DeviceFlashUpdateTimeOut" setting only if it is
        /// positive; any exception while reading settings is swallowed and the default stays. The
        /// logger is assigned before the try, so it is set even when configuration fails.
        /// </summary>
        static DeviceFlashUpdater()
        {

            DeviceFlashUpdateTimeOut = 20000;

            Logger = LogManager.GetLogger("Ratatosk.Dfu");

            try
            {
                var settings = RatatoskConfiguration.GetSettings();

                if (settings.ContainsKey("DeviceFlashUpdateTimeOut"))
                {
                    if (settings.Value<int>("DeviceFlashUpdateTimeOut") > 0)
                    {
                        DeviceFlashUpdateTimeOut = settings.Value<int>("DeviceFlashUpdateTimeOut");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Searched anew on every access, and each WriteData and ReadUpdateStatus call goes through
        /// it; the first FirmwareItem named "DfuDspCodeSlot" wins, and a BlackboardException is
        /// thrown if none exists.
        /// </summary>
        public Firmware DfuFirmware
        {
            get
            {
                var dfucodeItem = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(p => p is FirmwareItem && p.DisplayName == DeviceFlashUpdater.OsDfuCodeSlot) as FirmwareItem;

                if (dfucodeItem == null)
                    throw new BlackboardException(string.Format("Missing layoutitem {0} in the storage layout", DeviceFlashUpdater.OsDfuCodeSlot));

                return dfucodeItem.Firmware;
            }
        }


        /// <summary>
        /// The steps run in a fixed order: certificate, chunks, check, reset. An exception in any
        /// step ends the method, so the check and the reset never run after a failed chunk.
        /// </summary>
        public void UpdateFlash(Channel channel, DeviceUpdatePackage package)
        {
            WriteCertificate(channel, package.CertificateChunk);

            Logger.Trace("C  Certificate is written.");

            int i = 1;
            foreach (var chunk in package.Chunks)
            {
                WriteChunk(channel, chunk);

                // i++ passes the old value, so chunks are numbered from 1.
                Logger.Trace("C  No. {0} / {1} chunk is written.", i++, package.Chunks.Count);
            }

            Logger.Trace("C  All chunks are written.");

            CheckImageAgainstCertificate(channel);

            Logger.Trace("C  DFU-package-update is accepted");

            ResetDevice(channel);

            Logger.Trace("C  Device is reset after the DFU");
        }

        /// <summary>
        /// Writes the certificate and only the first stopAfterChunkNo chunks, with no check or
        /// reset. For example, stopAfterChunkNo 2 writes chunks 1 and 2, breaks when index reaches
        /// 3, and prints 2. A value of 0 writes no chunks, and a value at or above the chunk count
        /// writes them all.
        /// </summary>
        [HiddenAttribute]
        public void StartFlashUpdateAndPause(Channel channel, DeviceUpdatePackage package, int stopAfterChunkNo)
        {
           
            this.WriteCertificate(channel, package.CertificateChunk);
            Console.WriteLine("FwUpd: Certificate is written");

            var index = 1;
            foreach (var chunk in package.Chunks)
            {
                if (index == stopAfterChunkNo+1)
                break;       
                this.WriteChunk(channel, chunk);
                index++;
            }         
            Console.WriteLine("\nFwUpd: The DFU update process is paused after writing {0} chunks to the HI", index -1);
            
        }

        /// <summary>
        /// Over BLE only the restart command is sent, without waiting for a reply. Otherwise the
        /// flag that BootIntoDfuMode set is cleared, then a normal boot is tried twice, and a
        /// second failure propagates.
        /// </summary>
        private void ResetDevice(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                channel.WriteGatt(BleDfuCharacteristics.DfuCommand, BitConverter.GetBytes(DfuCmdRestart));
            }
            else
            {
                I2CSetBootModeFlag(channel, false);

                try
                {
                    channel.Boot(BootType.Normal);
                }
                catch (Exception)
                {
                    Logger.Trace("C2  Booting to Normal Mode failed try again");
                    channel.Boot(BootType.Normal);
                }
            }
        }

        private void WriteCertificate(Channel channel, DeviceUpdateChunk certificate)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // The certificate bytes are sent in MTU-sized packets, and the last one waits for
                // a DfuNotify value whose third byte equals DfuNotifyNextData.
                BleWrite(channel, BleDfuCharacteristics.DfuCertificateWrite, certificate.Data, new byte[] { 0x20, 0x00, 0x01, 0x00 });
            }
            else
            {
                // GetInt16Array reinterprets the bytes as shorts, which go into certbuf; their
                // byte count goes into CertDataByteCount, followed by polling for status 0x01.
                WriteData(channel, CertificateBuffer, certificate.Data.GetInt16Array(), CertDataByteCount, DfuNotifyNextData);
            }

        }

        private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                BleWrite(channel, BleDfuCharacteristics.DfuFlashWrite, chunk.Data, new byte[] { 0x20, 0x00, 0x01, 0x00 });
            }
            else
            {
                WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, DfuNotifyNextData);
            }
        }

        private void CheckImageAgainstCertificate(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // Sends the update-complete command and waits for a notification carrying status
                // byte 0x0E.
                channel.WriteGattAndAwait(
                    BleDfuCharacteristics.DfuCommand,
                    BitConverter.GetBytes(DfuCmdUpdateComplete),
                    BleDfuCharacteristics.DfuNotify,
                    new byte[] { 0x20, 0x00, (byte)DfuStatusAllCheckPassed, 0x00 },
                    DeviceFlashUpdateTimeOut);
            }
            else
            {
                // Without this clear, WaitForDone would read the 0x01 left by the last chunk and
                // throw, because it counts any non-zero status other than the expected one as an
                // error.
                ClearUpdateStatus(channel);

                this.WriteData(channel, OsWlImageUpdated, new short[] { 1 });

                WaitForDone(channel, DfuStatusAllCheckPassed, OsWlImageUpdated);
            }


        }

        /// <summary>
        /// An array symbol takes all values, while a scalar symbol takes only the first; empty data
        /// on a scalar symbol makes First throw. The value is set locally, then written to the
        /// device.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<short> data)
        {
            var symbol = DfuFirmware.Variables[target];

            short[] values = data as short[] ?? data.ToArray();

            if (symbol.Type is ArraySymbolType)
            {
                symbol.Value = values;
            }
            else
            {
                symbol.Value = values.First();
            }

            Logger.Trace("C2  Writing data to the symbol {0}:", target);
            // Each short becomes two bytes in the log line.
            Logger.Trace("C2  " + ArrayStringSerializer<byte>.ToString(values.SelectMany(BitConverter.GetBytes).ToArray()));

            symbol.Write(channel);
        }

        /// <summary>
        /// The payload is written, the status is cleared, and only then is the byte count written.
        /// For example, 128 shorts write a count of 256.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification)
        {
            short[] values = data as short[] ?? data.ToArray();

            WriteData(channel, target, values);

            ClearUpdateStatus(channel);

            WriteData(channel, notification, new short[] { (short)(values.Length * 2) });
        }

        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification, short expectedStatus)
        {
            WriteData(channel, target, data, notification);

            WaitForDone(channel, expectedStatus, target);
        }

        /// <summary>
        /// Reads the status at least once, then every 10 ms. It returns on the expected value,
        /// throws at once on any other non-zero value, and keeps polling while the status stays 0
        /// until the timeout has elapsed, measured with DateTime.Now.
        /// </summary>
        private void WaitForDone(Channel channel, short expectedStatus, string target)
        {
            var start = DateTime.Now;
            TimeSpan time;
            short status;
            do
            {
                status = ReadUpdateStatus(channel);

                if (status == expectedStatus)
                    return;

                if (status != 0)
                    throw new BlackboardException(string.Format("Error status \"{0}\" detected while writing \"{1}\". Expected status \"{2}\".", status, target, expectedStatus));

                System.Threading.Thread.Sleep(10);

                time = DateTime.Now - start;
            }
            while (time.TotalMilliseconds <= DeviceFlashUpdateTimeOut);

            throw new BlackboardException(string.Format("Timeout of writing \"{0}\".", target));
        }

        private short ReadUpdateStatus(Channel channel)
        {
            var updateStatus = this.DfuFirmware.Variables[DfuUpdateStatus];
            updateStatus.Read(channel);

            // The device read fills updateStatus.Value, which is cast to short.
            return (short)updateStatus.Value;
        }

        private void ClearUpdateStatus(Channel channel)
        {
            WriteData(channel, DfuUpdateStatus, new short[] { 0 });
        }

        public void BootIntoDfuMode(Channel channel)
        {
            // The flag is set before the DfuMode boot, and ResetDevice clears it again on the
            // non-BLE path.
            SetBootModeFlag(channel, true);

            channel.Boot(BootType.DfuMode);

            Logger.Trace("C  Booted into the DFU mode.");
        }

        private void SetBootModeFlag(Channel channel, bool enable)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
                BleSetBootModeFlag(channel, enable);
            else
                I2CSetBootModeFlag(channel, enable);
        }

        /// <summary>
        /// Finds the first FixedSizeLayoutItem named BootModeFlag, throwing if it is missing.
        /// </summary>
        private void I2CSetBootModeFlag(Channel channel, bool enable)
        {
            var metalItem = Blackboard.StorageLayout
                .LayoutItems
                .Values
                .FirstOrDefault(p => p is FixedSizeLayoutItem && p.DisplayName == BootModeFlag);

            if (metalItem == null)
                throw new BlackboardException(string.Format("Missing layoutitem {0} in the storage layout", DeviceFlashUpdater.BootModeFlag));

            // The conditional yields an int, so four bytes (1 or 0) are set at offset 0 of the
            // item before it is written.
            metalItem.SetRange(0, BitConverter.GetBytes(enable ? 0x0001 : 0x0000));

            metalItem.Write(channel);
        }

        private static void BleSetBootModeFlag(Channel channel, bool enable)
        {
            // Sends the same four int bytes as the non-BLE path, through a large-buffer write.
            channel.WriteGattLargeBuffer(BleFitCharacteristics.FitDfuModeFlagCommit, BitConverter.GetBytes(enable ? 0x0001 : 0x0000));
        }

        /// <summary>
        /// Splits data into packets and writes each one, but only the last packet waits for
        /// expectedValues on DfuNotify. Empty data sends nothing and waits for nothing.
        /// </summary>
        private static void BleWrite(Channel channel, string gattCharacteristic, byte[] data, byte[] expectedValues)
        {
            int buffer = channel.GetMaxGattPacketDataLength();
            // A size of 1 would round down to 0, and with 0 the loop would send empty packets
            // forever without advancing start.
            if (buffer <= 1)
                throw new PlatformException($"Invalid MTU: {buffer}");

            // Rounds down to even, so each packet holds whole 16-bit words; for example, 243
            // becomes 242.
            buffer = buffer / 2 * 2;
            Logger.Trace("C2  Max payload is:" + buffer);
            
            int start = 0;
            int total = data.Length;
            int count = 0;
            bool finalPacket = false;
            
            while (start < total)
            {
                int limited = total - start;

                // With buffer 242 and 500 bytes, the packets are 242, 242 and 16, and the last one
                // is awaited. With 484 bytes, the second packet is exactly 242, which is not
                // greater than buffer, so it is final.
                if (limited > buffer)
                    limited = buffer;
                else
                    finalPacket = true;

                var packet = new List<byte>();
                packet.AddRange(data.SubArray(start, limited));
                count++;

                if (!(finalPacket))
                {
                    channel.WriteGatt(gattCharacteristic, packet.ToArray());
                }
                else
                {
                    Logger.Trace("C2  Last package (no. {0}) => channel.WriteGattAndAwait()", count);
                    channel.WriteGattAndAwait(gattCharacteristic, packet.ToArray(), BleDfuCharacteristics.DfuNotify, expectedValues, DeviceFlashUpdateTimeOut);
                    return;
                }

                start += limited;

            }
        }


    }
}
