 /*
  * Carries a firmware update through service mode: UpdateFlash writes the certificate and then
  * each image chunk, asks the device to check the image against the certificate, and finally
  * restarts it. Over BLE, each block is split into even-sized GATT packets, and only the last
  * packet waits for a status notification. Otherwise, each block is written into a variable of the
  * service-mode firmware found in the storage layout. The status is then cleared, the byte count
  * is written to a companion variable, and dfuUpdateStatus is polled until the expected code
  * appears. Both the poll and the BLE wait are limited by ServiceModeTimeOut, read once from
  * configuration.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.Hybrid.Dooku3.Controls.Shared;
using NLog;

namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    public class ServiceModeHandler:BlackboardComponent
    {
        #region FIELDS
        private const string CertificateBuffer = "certbuf";
        private const string CertDataByteCount = "CertDataByteCount";
        private const string ImageBuffer = "imageBuf";
        private const string ImageDataByteCount = "ImageDataByteCount";
        private const string OsWlImageUpdated = "osWlImageUpdated";
        private const string DfuUpdateStatus = "dfuUpdateStatus";
        private const string DfuStatus = "dfuStatus";
        private const string OsServiceModeCodeSlot = "ServiceModeDspCodeSlot";
        private const string BootModeFlag = "BootModeFlag";
        private const Int16 ServiceModeCmdUpdateComplete = 0x0002;  // to start Steel CheckImage();
        private const Int16 ServiceModeCmdRestart = 0x0003;
        private const string ServiceModeTimeOutKey = "ServiceModeTimeOut"; //time out in ms for waiting status change in service mode
        /// <summary>
        /// Default of 20000 ms, replaced by the static constructor when configuration holds a
        /// positive ServiceModeTimeOut.
        /// </summary>
        private static readonly int ServiceModeTimeOut = 20000;
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.ServiceMode");

        /// <summary>
        /// Any error while reading settings is swallowed, so the 20000 ms default stays; zero or
        /// negative configured values are ignored.
        /// </summary>
        static ServiceModeHandler()
        {
            try
            {
                var settings = RatatoskConfiguration.GetSettings();
                Logger.Trace("H  ServiceModeHandler initiation, ServiceModeTimeOut set to {0}ms", ServiceModeTimeOut);
                if (settings.ContainsKey(ServiceModeTimeOutKey) && settings.Value<int>(ServiceModeTimeOutKey) > 0)
                {
                    ServiceModeTimeOut = settings.Value<int>(ServiceModeTimeOutKey);
                    Logger.Trace("H  ServiceModeTimeOut changed to {0}ms", ServiceModeTimeOut);
                }   
            }
            catch
            {
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Searches the storage layout on every access instead of caching, and throws
        /// BlackboardException if no firmware item is named ServiceModeDspCodeSlot. Every
        /// direct-memory variable in this class is resolved through it.
        /// </summary>
        public Firmware ServiceModeFirmware
        {
            get
            {
                var layoutitem =
                    Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(
                        p => p is FirmwareItem && p.DisplayName == OsServiceModeCodeSlot) as FirmwareItem;
                if (layoutitem == null)
                {
                    throw new BlackboardException("Missing layoutitem ServiceModeDspCodeSlot in the storage layout");
                }

                return layoutitem.Firmware;
            }
        } 
        #endregion

        #region METHODS

        /// <summary>
        /// Each step throws on failure, so a failed certificate, chunk or image check stops the
        /// sequence before ResetDevice runs.
        /// </summary>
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

            Logger.Trace("H  Write Certificate.");
            WriteCertificate(channel, package.CertificateChunk);
            Logger.Trace("H  Certificate is written.");

            var i = 1;
            foreach (var chunk in package.Chunks)
            {
                WriteChunk(channel, chunk);
                Logger.Trace("H  No. {0} / {1} chunk is written.", i++, package.Chunks.Count);
            }
            Logger.Trace("H  All chunks are written.");

            CheckImageAgainstCertificate(channel);
            Logger.Trace("H  ServiceMode is done");

            ResetDevice(channel);
        }

        public void BootIntoServiceMode(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            channel.Boot(BootType.ServiceMode);
        }

        /// <summary>
        /// Wraps raw certificate bytes in a DeviceUpdateChunk so they take the same path as a
        /// package certificate.
        /// </summary>
        public void WriteTheCertificate(Channel channel, byte[] certificate)
        {
            var chunk = new DeviceUpdateChunk(0, certificate, true, false);
            WriteCertificate(channel, chunk);
        }

        public void WriteCertificate(Channel channel, DeviceUpdateChunk certificate)
        {
            var certificateData = certificate.Data;
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            // Over BLE, the certificate goes in packets to the certificate characteristic, and the
            // last packet waits for the status bytes {0x20, 0x00, 0x01, 0x00}.
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                BleWrite(channel, HdiServiceCharacteristics.HdiCertificateWrite, certificateData,
                    new byte[] {0x20, 0x00, 0x01, 0x00}); //DSP_OS_DATATRANSFERRED is expected
                
                return;
            }

            var data = certificateData.GetInt16Array();

            // Direct path: fills certbuf, clears the status, writes the byte count to
            // CertDataByteCount, then waits for status 1.
            WriteData(channel, CertificateBuffer, data, CertDataByteCount, 1);

        }

        /// <summary>
        /// Over BLE, the restart command 0x0003 is sent as {0x03, 0x00} with no reply awaited;
        /// otherwise the channel boots into normal mode.
        /// </summary>
        private void ResetDevice(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                channel.WriteGatt(HdiServiceCharacteristics.HdiCommand,
                    BitConverter.GetBytes(ServiceModeCmdRestart));
            }
            else
            {
                channel.Boot(BootType.Normal);
            }
            Logger.Trace("H  Booted into Normal mode (if possible).");
        }

        /// <summary>
        /// Same scheme as the certificate, using imageBuf and ImageDataByteCount on the direct path
        /// and the flash characteristic over BLE.
        /// </summary>
        private void WriteChunk(Channel channel, DeviceUpdateChunk chunk)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                BleWrite(channel,  HdiServiceCharacteristics.HdiFlashWrite, chunk.Data,
                    new byte[] { 0x20, 0x00, 0x01, 0x00 });//DSP_OS_DATATRANSFERRED is expected
                return;
            }

            WriteData(channel, ImageBuffer, chunk.Data.GetInt16Array(), ImageDataByteCount, 1);
        }
        /// <summary>
        /// Splits data into packets of the channel's maximum GATT payload rounded down to even, so
        /// each packet holds a whole number of 16-bit words. With a maximum of 183 the size is 182,
        /// and 500 bytes go as 182, 182 and a final 136. Every packet but the last is a plain
        /// write; the last waits for the expected notification. Exactly 364 bytes give 182 and then
        /// a final 182, because a remainder equal to the size counts as final. Empty data writes
        /// nothing and waits for nothing.
        /// </summary>
        static private void BleWrite(Channel channel, string gattCharacteristic, byte[] data,byte[] expectedValues)
        {
            int packageSize = channel.GetMaxGattPacketDataLength();
            // A size of 0 or 1 would round to 0, and startIndex would then never advance.
            if (packageSize <= 1)
            {
                throw new PlatformException(string.Format("Invalid MTU: {0}", packageSize));
            }
            packageSize = (packageSize / 2) * 2; //even

            Logger.Trace("H  BleWrite: Max payload is: {0}", packageSize);  
            var startIndex = 0;
            int length = data.Length;
            var packageCount = 0;
            var finalPackageWritten = false;

            while (startIndex < length)
            {
                var toWrite = length - startIndex;
                if (toWrite > packageSize)
                {
                    toWrite = packageSize;
                }
                else
                {
                    finalPackageWritten = true;
                }
                var slice = new List<byte>();
                slice.AddRange(data.SubArray(startIndex,toWrite));
                packageCount++;
                if (!finalPackageWritten)
                {
                    channel.WriteGatt(gattCharacteristic, slice.ToArray());
                }
                else
                {
                    Logger.Trace("H  Last package (no. {0}) => channel.WriteGattAndAwait()", packageCount);
                    channel.WriteGattAndAwait(gattCharacteristic, slice.ToArray(), HdiServiceCharacteristics.HdiNotify, expectedValues, ServiceModeTimeOut);
                    return;
                }
                startIndex += toWrite;
            }
        }

        /// <summary>
        /// Over BLE, sends update-complete 0x0002 and expects the status bytes {0x20, 0x00, 0x0E,
        /// 0x00}. On the direct path, clears the status, writes 1 to osWlImageUpdated and polls for
        /// 0x000E.
        /// </summary>
        private void CheckImageAgainstCertificate(Channel channel)
        {
            if (channel.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                Logger.Trace("H  CheckImageAgainstCertificate => channel.WriteGattAndAwait()");
                channel.WriteGattAndAwait(HdiServiceCharacteristics.HdiCommand,
                    BitConverter.GetBytes(ServiceModeCmdUpdateComplete),
                    HdiServiceCharacteristics.HdiNotify, new byte[] {0x20, 0x00, 0x0E, 0x00}, ServiceModeTimeOut); //DSP_OS_ALL_CHECKS_PASSED is expected
                return;
            }
            Logger.Trace("H  CheckImageAgainstCertificate => write 1 to OsWlImageUpdated and wait");
            ClearUpdateStatus(channel);
            WriteData(channel, OsWlImageUpdated, new short[] { 1 });

            WaitForDone(channel, 0x000e, OsWlImageUpdated);
        }

        /// <summary>
        /// An array symbol takes the whole array, while a scalar symbol takes only the first
        /// element; an empty sequence then throws from First. The bytes are logged before the
        /// write.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<Int16> data)
        {
            var variable = ServiceModeFirmware.Variables[target];

            var dataArray = data as Int16[] ?? data.ToArray();
            if (variable.Type is ArraySymbolType)
            {
                variable.Value = dataArray;
            }
            else
            {
                variable.Value = dataArray.First();
            }
            Logger.Trace("H  Writing data to the symbol {0}:", target);
            Logger.Trace("H  {0}", ArrayStringSerializer<byte>.ToString(dataArray.SelectMany(BitConverter.GetBytes).ToArray()));
            variable.Write(channel);
        }

        /// <summary>
        /// Writes the data, clears the status, then writes the length in bytes to the notification
        /// variable. The status is cleared before the count is written so that WaitForDone starts
        /// from 0 rather than a leftover value. For example, 256 words give a count of 512; above
        /// 16383 words the count wraps negative in the Int16 cast.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<Int16> data, string notification)
        {
            var dataArray = data as Int16[] ?? data.ToArray();
            WriteData(channel, target, dataArray);
            ClearUpdateStatus(channel);
            Logger.Trace("H  Notify DSP that the writing is done");
            WriteData(channel, notification, new[] {(Int16) (dataArray.Length*2)});
        }

        /// <summary>
        /// Adds WaitForDone for expectedStatus; target only names the symbol in error messages.
        /// </summary>
        private void WriteData(Channel channel, string target, IEnumerable<Int16> data, string notification,
            Int16 expectedStatus)
        {
            WriteData(channel, target, data, notification);

            WaitForDone(channel, expectedStatus, target);
        }

        /// <summary>
        /// Polls the update status every 10 ms. A status of 0 means still busy, expectedStatus
        /// returns, and any other value throws at once, naming target. At least one read happens,
        /// and after ServiceModeTimeOut ms without a match the method throws.
        /// </summary>
        private void WaitForDone(Channel channel, Int16 expectedStatus, string target)
        {
            var startTime = DateTime.Now;
            Logger.Trace("H  WaitForDone: checking {0}, waiting for status={1}", DfuUpdateStatus, expectedStatus);
            do
            {
                var dfuStatus = ReadUpdateStatus(channel);

                if (dfuStatus == expectedStatus)
                {
                    Logger.Trace("H  Expectedstatus={0}  received, , dfuStatus is {1}", expectedStatus, dfuStatus);
                    return; // done
                }
                if (dfuStatus != 0)
                {
                    throw new BlackboardException(string.Format("Error status \"{0}\" detected while writing \"{1}\". Expected status \"{2}\".",
                        dfuStatus, target, expectedStatus));
                }
                System.Threading.Thread.Sleep(10);
                
            } while ((DateTime.Now - startTime).TotalMilliseconds <= ServiceModeTimeOut);
            throw new BlackboardException(string.Format("Timeout of writing \"{0}\" (timeout: {1}ms), expectedstatus of {2} not met.", 
                target, ServiceModeTimeOut, expectedStatus));
        }

        /// <summary>
        /// Without direct memory access, the status comes from a 2-byte DFU Status read over GATT,
        /// keeping the low 16 bits of the UInt32 result, so 0xFFFF becomes -1.
        /// </summary>
        public Int16 ReadUpdateStatus(Channel channel)
        {
            if (!channel.IsDirectMemoryAccessGranted)
            {
                return (Int16) OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, 2, OsEventHandlerShared.DfuCommands.Status); 
            }

            var variable = ServiceModeFirmware.Variables[DfuUpdateStatus];
            variable.Read(channel);
            return (Int16) variable.Value;
        }

        /// <summary>
        /// Uses the same GATT read as ReadUpdateStatus when direct memory access is missing; only
        /// the direct path reads a different variable, dfuStatus.
        /// </summary>
        public Int16 ReadDfuStatus(Channel channel)
        {
            if (!channel.IsDirectMemoryAccessGranted)
            {
                return (Int16) OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, 2, OsEventHandlerShared.DfuCommands.Status);
            }

            var variable = ServiceModeFirmware.Variables[DfuStatus];
            variable.Read(channel);
            return (Int16)variable.Value;
        }

        /// <summary>
        /// The two paths use different rules. Over GATT any non-zero value means valid, while the
        /// direct path needs the first element of the DFCValid array to be exactly 1, so a value of
        /// 2 counts as valid only over GATT.
        /// </summary>
        public bool IsDfcValid(Channel channel)
        {
            if (!channel.IsDirectMemoryAccessGranted)
            {
                return ((Int16) OsEventHandlerShared.ReadGattCharateristicInServiceMode(channel, 2,
                    OsEventHandlerShared.DfuCommands.GetDfcValid) != 0);
            }

            var variable = ServiceModeFirmware.Variables["DFCValid"];
            variable.Read(channel);
            return ((Int16[]) variable.Value)[0] == 1;
        }

        /// <summary>
        /// WaitForDone treats 0 as still busy, so after this write any non-zero status must be a
        /// new value from the device.
        /// </summary>
        private void ClearUpdateStatus(Channel channel)
        {
            Logger.Trace("H  Clear the update status");
            WriteData(channel, DfuUpdateStatus, new short[] {0}); //clear status to allow the DSP to set some other value
        }
        #endregion
    }
}
