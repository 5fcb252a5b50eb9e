using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku3.Controls.Shared
{
    /// <summary>
    /// H1 - Perform service mode data transfer firmware update
    /// </summary>
    public class ServiceModeHandler : BlackboardComponent
    {
        /// <summary>
        /// Names of symbols in the service mode firmware; they must match the variable names there
        /// exactly, or the indexer lookup in WriteData fails.
        /// </summary>
        private const string CertificateBuffer = "certbuf";
        private const string CertDataByteCount = "CertDataByteCount";
        private const string ImageBuffer = "imageBuf";
        private const string ImageDataByteCount = "ImageDataByteCount";
        private const string OsWlImageUpdated = "osWlImageUpdated";
        private const string DfuUpdateStatus = "dfuUpdateStatus";
        private const string DfuStatus = "dfuStatus";
        private const string DfcValid = "DFCValid";

        private const string OsServiceModeCodeSlot = "ServiceModeDspCodeSlot";
        private const string BootModeFlag = "BootModeFlag";

        /// <summary>
        /// Command codes written as little-endian shorts to the HDI command characteristic over
        /// BLE.
        /// </summary>
        private const short ServiceModeCmdUpdateComplete = 2;
        private const short ServiceModeCmdRestart = 3;

        private const string ServiceModeTimeOutKey = "ServiceModeTimeOut";
        /// <summary>
        /// Milliseconds used both for BLE acknowledgements and for polling the wired status;
        /// defaults to 20000 unless a positive setting overrides it.
        /// </summary>
        private static readonly int ServiceModeTimeOut;

        private static readonly Logger Logger;

        /// <summary>
        /// Initializes the <see cref="ServiceModeHandler"/> class.
        /// </summary>
        static ServiceModeHandler()
        {
            ServiceModeTimeOut = 20000;
            Logger = LogManager.GetLogger("Ratatosk.ServiceMode");

            // Any failure reading settings is swallowed so the type still initializes with the
            // default timeout.
            try
            {
                RatatoskSettings settings = RatatoskConfiguration.GetSettings();
                Logger.Trace("H2  ServiceModeHandler initiation, ServiceModeTimeOut set to {0}ms", ServiceModeTimeOut);

                // Zero or negative settings are ignored, keeping the default.
                if (settings.ContainsKey(ServiceModeTimeOutKey) && settings.Value<int>(ServiceModeTimeOutKey) > 0)
                {
                    ServiceModeTimeOut = settings.Value<int>(ServiceModeTimeOutKey);
                    Logger.Trace("H2  ServiceModeTimeOut changed to {0}ms", ServiceModeTimeOut);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Gets the service mode firmware.
        /// </summary>
        /// <value>
        /// The service mode firmware.
        /// </value>
        /// <exception cref="BlackboardException">Missing layoutitem {0} in the storage layout.</exception>
        /// C1 - Get firmware for service mode
        public Firmware ServiceModeFirmware
        {
            get
            {
                // Looked up on every access, so a storage layout change is picked up, but each
                // symbol access scans the layout items again.
                var firmwareItem = Blackboard.StorageLayout.LayoutItems.Values
                    .FirstOrDefault(p => p is FirmwareItem && p.DisplayName == OsServiceModeCodeSlot) as FirmwareItem;

                if (firmwareItem == null)
                {
                    throw new BlackboardException($"Missing layoutitem {OsServiceModeCodeSlot} in the storage layout");
                }

                return firmwareItem.Firmware;
            }
        }

        /// <summary>
        /// Updates the flash.
        /// </summary>
        /// <param name="channel">The channel in which to do the job.</param>
        /// <param name="package">The package with updates</param>
        /// <exception cref="System.ArgumentNullException">
        /// channel
        /// or
        /// package
        /// </exception>
        /// H1 - Perform device firmware update through service mode for DFU
        public void UpdateFlash(Channel channel, DeviceUpdatePackage package)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            // Order matters: the device needs the certificate before image chunks, all chunks
            // before the check, and the check before the restart.
            Logger.Trace("H  Write Certificate.");

            // Writes the certificate to the device
            WriteCertificate(channel, package.CertificateChunk);

            Logger.Trace("H  Certificate is written.");

            // start at 1 to include the certificate
            var cnt = 1;
            foreach (var chunk in package.Chunks)
            {
                Logger.Trace("H  Write chunk no. {0} / {1}", cnt++, package.Chunks.Count);

                // Writes the data to the device
                WriteChunk(channel, chunk);
            }

            Logger.Trace("H  All chunks are written.");

            // Forces a check against the certificate
            CheckImageAgainstCertificate(channel);

            Logger.Trace("H  ServiceMode UpdateFlash is done");
            ResetDevice(channel);
        }

        /// <summary>
        /// Boots into service mode.
        /// </summary>
        /// <param name="channel">The channel to be booted</param>
        /// <exception cref="System.ArgumentNullException">channel</exception>
        /// H1 - Perform device boot into service mode
        public void BootIntoServiceMode(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            channel.Boot(BootType.ServiceMode);
        }

        /// <summary>
        /// Write the certificate containing the SecureUpdatePackage to the device.
        /// </summary>
        /// <param name="channel">The channel to be written to</param>
        /// <param name="certificate">The certificate data.</param>
        /// H1 - Write Certificate
        public void WriteTheCertificate(Channel channel, byte[] certificate)
        {
            var chunk = new DeviceUpdateChunk(0, certificate, true, false);
            WriteCertificate(channel, chunk);
        }

        /// <summary>
        /// Write the certificate from a DeviceUpdateChunk to the device.
        /// </summary>
        /// <param name="channel">The channel to be written to</param>
        /// <param name="certificate">The chunk holding the certificate.</param>
        /// H1 - Write the File Transfer Certificate to the HI, BLE or wire
        public void WriteCertificate(Channel channel, DeviceUpdateChunk certificate)
        {
            // Reads certificate.Data before the channel check, so a null certificate throws
            // NullReferenceException even when the channel is also null.
            var certificateData = certificate.Data;

            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // Over BLE the device acknowledges with a four-byte notify: type, 0, status, 0.
                BleWrite(channel, HdiServiceCharacteristics.HdiCertificateWrite, certificateData, new byte[] { (byte)ServiceModeBleNotifyType.ServiceModeStatus, 0, (byte)ServiceModeStatus.RequestNextData, 0 });
                return;
            }

            // Over wire the certificate goes into the buffer symbol and its byte count is then
            // written to signal the device, which replies with RequestNextData.
            WriteData(channel, CertificateBuffer, certificateData.GetInt16Array(), CertDataByteCount, (short)ServiceModeStatus.RequestNextData);
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        /// <param name="channel">The channel.</param>
        private void ResetDevice(Channel channel)
        {
            // Over BLE the restart is a command, so the channel does not boot it directly.
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // BLE needs restart through a write to a characteristic
                channel.WriteGatt(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes(ServiceModeCmdRestart));
            }
            else
            {
                channel.Boot(BootType.Normal);
            }

            // No confirmation is awaited, so a failed restart is not reported here.
            Logger.Trace("H  Booted into Normal mode (if possible).");
        }

        /// <summary>
        /// Writes the data chunk.
        /// </summary>
        /// <param name="channel">The channel to be updated.</param>
        /// <param name="chunk">The data to be written.</param>
        /// H1 - Write data chunk over BLE or through wire
        private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                BleWrite(channel, HdiServiceCharacteristics.HdiFlashWrite, chunk.Data, new byte[] { (byte)ServiceModeBleNotifyType.ServiceModeStatus, 0, (byte)ServiceModeStatus.RequestNextData, 0 });
                return;
            }

            // For wire we write the chunk to the buffer.
            WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, (short)ServiceModeStatus.RequestNextData);
        }

        /// <summary>
        /// Writes the specified data in chunks that matches the Mtu size using the BLE protocol
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="gattCharacteristic">The GATT characteristic to write to.</param>
        /// <param name="data">The data to be written.</param>
        /// <param name="expectedValues">The expected return values on the notify characteristic</param>
        /// <exception cref="PlatformException">Invalid MTU.</exception>
        /// H1 - Write to a BLE characteristic
        private static void BleWrite(Channel channel, string gattCharacteristic, byte[] data, byte[] expectedValues)
        {
            int mtu = channel.GetMaxGattPacketDataLength();
            if (mtu <= 1)
            {
                throw new PlatformException($"Invalid MTU: {mtu}");
            }

            // Rounds the payload down to an even size, so 23 becomes 22, and every packet except
            // the last keeps whole 16-bit words.
            mtu = (mtu / 2) * 2;
            Logger.Trace("H2  BleWrite: Max payload is: {0}", mtu);

            int dataOffset = 0;
            int remainingSize = data.Length;
            int packageCounter = 0;
            bool lastPackage = false;

            // With empty data the loop never runs, so nothing is written and no acknowledgement is
            // awaited.
            while (dataOffset < remainingSize)
            {
                var packageLenght = remainingSize - dataOffset;
                // Data of exactly mtu bytes is sent as a single last package.
                if (packageLenght > mtu)
                {
                    packageLenght = mtu;
                }
                else
                { // this is the last package to be sent, we need to signal the DFU service by a notification and wait for the SM status
                    lastPackage = true;
                }

                var package = new List<byte>();
                package.AddRange(data.SubArray(dataOffset, packageLenght));

                packageCounter++;
                if (!lastPackage)
                {
                    channel.WriteGatt(gattCharacteristic, package.ToArray());
                }
                else
                {
                    Logger.Trace("H2  Last package (no. {0}) => channel.WriteGattAndAwait()", packageCounter);
                    // Only the last package waits for the device notify; earlier packets are
                    // written without any acknowledgement.
                    channel.WriteGattAndAwait(gattCharacteristic, package.ToArray(), HdiServiceCharacteristics.HdiNotify, expectedValues, ServiceModeTimeOut);
                    return;
                }

                dataOffset += packageLenght;
            }
        }

        /// <summary>
        /// Checks the image against certificate.
        /// This is an automatic check implemented by the device software when the last specified block has been written to the device.
        /// It is not meant to be a 'perform check again' operation.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// H1 - Check against the image using the certificate
        private void CheckImageAgainstCertificate(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                Logger.Trace("H2  CheckImageAgainstCertificate => channel.WriteGattAndAwait()");
                
                // A sucessful update package has been loaded to device and DSP is in service mode
                channel.WriteGattAndAwait(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes(ServiceModeCmdUpdateComplete), HdiServiceCharacteristics.HdiNotify, new byte[] { (byte)ServiceModeBleNotifyType.ServiceModeStatus, 0, (byte)ServiceModeStatus.AllCheckPassed, 0 }, ServiceModeTimeOut);
            }
            else
            {
                Logger.Trace("H2  CheckImageAgainstCertificate => write 1 to OsWlImageUpdated and wait");
                // The status is cleared first so that a leftover status from the last chunk is not
                // taken as the answer to this check.
                ClearUpdateStatus(channel);

                // Trigger to testing if the wireless image is complete and valid
                WriteData(channel, OsWlImageUpdated, new short[] { 1 });
                WaitForDone(channel, (short)ServiceModeStatus.AllCheckPassed, OsWlImageUpdated);
            }
        }

        /// <summary>
        /// Write the data to the target specified.
        /// </summary>
        /// <param name="channel">Channel with the active connection.</param>
        /// <param name="target">Symbol to use as a write target in this connection.</param>
        /// <param name="data">Write data.</param>
        private void WriteData(Channel channel, string target, IEnumerable<short> data)
        {
            VariableSymbol symbol = ServiceModeFirmware.Variables[target];

            // Enumerates the input only once, even when a lazy sequence is passed.
            var dataArray = data as short[] ?? data.ToArray();

            if (symbol.Type is ArraySymbolType)
            {
                symbol.Value = dataArray;
            }
            else
            {
                // Scalar symbols take only the first element; empty data throws
                // InvalidOperationException.
                symbol.Value = dataArray.First();
            }

            Logger.Trace("H2  Writing data to the symbol {0}:", target);
            // Each short is logged as its bytes in platform byte order.
            Logger.Trace("H3  {0}", ArrayStringSerializer<byte>.ToString(dataArray.SelectMany(BitConverter.GetBytes).ToArray()));

            symbol.Write(channel);
        }
        
        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification)
        {
            var dataArray = data as short[] ?? data.ToArray();

            WriteData(channel, target, dataArray);
            // Status is cleared after the data is placed and before the byte count notification,
            // so the reply that follows can only come from this write.
            ClearUpdateStatus(channel);

            Logger.Trace("H2  Notify DSP that the writing is done");
            // The notification carries bytes, not shorts: 64 shorts give 128.
            WriteData(channel, notification, new[] { (short)(dataArray.Length * 2) });
        }

        private void WriteData(Channel channel, string target, IEnumerable<short> data, string notification, short expectedStatus)
        {
            WriteData(channel, target, data, notification);
            WaitForDone(channel, expectedStatus, target);
        }

        private void WaitForDone(Channel channel, short expectedStatus, string target)
        {
            // Wall clock time, so a system clock change can shorten or lengthen the wait.
            var now = DateTime.Now;

            Logger.Trace("H2  WaitForDone: checking {0}, waiting for status={1}", DfuUpdateStatus, expectedStatus);

            while (true)
            {
                var status = ReadUpdateStatus(channel);

                if (status == expectedStatus)
                {
                    Logger.Trace("H2  Expectedstatus={0}  received, , dfuStatus is {1}");
                    return;
                }

                // Zero means still busy; any other value that is not expected aborts at once
                // without waiting.
                if (status != 0)
                {
                    throw new BlackboardException($"Error status \"{status}\" detected while writing \"{target}\". Expected status \"{expectedStatus}\".");
                }

                Thread.Sleep(10);

                var elapsedTime = DateTime.Now - now;
                // The status is read at least once before the timeout is checked, so a reply that
                // is already there is never missed.
                if (elapsedTime.TotalMilliseconds <= ServiceModeTimeOut)
                {
                    continue;
                }

                throw new BlackboardException($"Timeout of writing \"{target}\" (timeout: {ServiceModeTimeOut}ms), expectedstatus of {expectedStatus} not met.");
            }
        }

        /// <summary>
        /// Reads the update status.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The update status.</returns>
        /// H1 - Read the device service mode update status
        public short ReadUpdateStatus(Channel channel)
        {
            // Without direct memory access the status comes through a GATT query instead of the
            // firmware symbol.
            if (!channel.IsDirectMemoryAccessGranted)
            {
                return (short)OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, (short)OsEventHandlerShared.DspCommandCode.Dfu, OsEventHandlerShared.DfuCommands.DfuQueryUpdateStatus);
            }

            var variable = ServiceModeFirmware.Variables[DfuUpdateStatus];
            variable.Read(channel);
            return (short)variable.Value;
        }

        /// <summary>
        /// Reads the update status.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The DFU status.</returns>
        /// H1 - Read DFU state machine status in service mode
        public short ReadDfuStatus(Channel channel)
        {
            if (!channel.IsDirectMemoryAccessGranted)
            {
                // Without direct memory access this runs the same update status query as
                // ReadUpdateStatus, not a separate DFU status query.
                return (short)OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, (short)OsEventHandlerShared.DspCommandCode.Dfu, OsEventHandlerShared.DfuCommands.DfuQueryUpdateStatus);
            }

            var variable = ServiceModeFirmware.Variables[DfuStatus];
            variable.Read(channel);
            return (short)variable.Value;
        }

        /// <summary>
        /// Check if dfc is valid in service mode.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>True if the DFC is valid.</returns>
        /// H1 - Read DFC valid flag in service mode
        public bool IsDfcValid(Channel channel)
        {
            if (!channel.IsDirectMemoryAccessGranted)
            {
                var dfcValid = (short)OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, (short)OsEventHandlerShared.DspCommandCode.Dfu, OsEventHandlerShared.DfuCommands.DfuCheckDfc);
                // The GATT path treats any nonzero value as valid, while the memory path accepts
                // only 1.
                return dfcValid != 0;
            }
            var variable = ServiceModeFirmware.Variables[DfcValid];
            variable.Read(channel);
            // Assumes the DFCValid symbol is an array; reading it as a scalar would throw
            // InvalidCastException.
            return ((short[])variable.Value)[0] == 1;
        }

        /// <summary>
        /// Clear the update status
        /// </summary>
        private void ClearUpdateStatus(Channel channel)
        {
            Logger.Trace("H2  Clear the update status");
            WriteData(channel, DfuUpdateStatus, new short[] { 0 });
        }
    }
}
