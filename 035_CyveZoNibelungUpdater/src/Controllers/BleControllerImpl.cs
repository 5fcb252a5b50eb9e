/*
 * Wraps a USB BLE host controller for the updater. Create builds one static USB device, abstract
 * factory and updater command set that every instance shares; it may also reset the HCI, and it
 * always connects. Instance methods query the PIC and nRF versions, the serial number and
 * credentials. They also switch the PIC into bootloader mode and wait for the bootloader device to
 * show up through PnP. CloseDown releases the static state so the next Create can open another
 * path. Dispose only stops the reader and closes the device, and leaves the statics in place for
 * reuse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Device.USB;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.NoahLink;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.Updater.Controllers
{
    [ExcludeFromCodeCoverage]
    internal class BleControllerImpl : IDisposable
    {
        /// <summary>
        /// Status byte value that marks a successful response. hci_GetFirmwareVersion and
        /// ValidateResponse check it at StatusIndex.
        /// </summary>
        private const byte Ack = 0x01;

        /// <summary>
        /// Byte offsets in a response: opcode, status, a length byte, the two version bytes (major
        /// at 3, minor at 4), and the firmware name, which starts at 5.
        /// </summary>
        private const int OpcodeIndex = 0;
        private const int StatusIndex = 1;
        private const int LengthIndex = 2;
        private const int VersionIndex = 3;
        private const int FirmwareNameIndex = 5;
        /// <summary>
        /// The length byte picks the name decoding: 10 means an application name read up to a NUL,
        /// and 17 means a bootloader name of a fixed 15 bytes.
        /// </summary>
        private const int AppNameLength = 10;
        private const int BootloaderNameLength = 17;

        /// <summary>
        /// USB vendor and product IDs that the WMI query in BootloaderPnpDeviceAvailable matches.
        /// </summary>
        private const string BootloaderVid = "16F0";
        private const string BootloaderPid = "0005";

        private readonly IBleHostController _bleHostController;
        private readonly IProgress _progress;
        /// <summary>
        /// These are static, so every instance, Create and CloseDown share one device, factory and
        /// command set until CloseDown clears them.
        /// </summary>
        private static string _devicePath;
        private static StandardUsbDevice _device;
        private static INibelungAbstractFactory _factory;
        private static IAirlinkHciUpdaterCommands _airlinkUpdater;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private BleControllerImpl(IBleHostController bleHostController, IProgress progress)
        {
            _bleHostController = bleHostController;
            _progress = progress;
        }

        public static BleControllerImpl Create(IProgress progress, bool doReset, string devicePath)
        {
            // devicePath is only taken on the first call after CloseDown; later calls ignore it
            // and reuse the stored device.
            if (_devicePath == null)
            {
                _devicePath = devicePath;
                _device = new StandardUsbDevice(_devicePath, UpdaterSettings.UsbReadPipeTimeout, UpdaterSettings.UsbWritePipeTimeout);
            }

            // Runs on every call, even when the device is reused.
            _device.Initialize();

            if (_factory == null)
            {
                var options = new NibelungOptionsBuilder()
                    .WithL2CapSignallingMode(L2CapSignallingMode.Off) // Note: This must be kept in sync with the other projects
                    .Build();
                _factory = NibelungAbstractFactory.Create(_device, false, options);
            }

            // Sends a raw HCI Reset packet (packet type, opcode, zero parameter length), waits 200
            // ms, then flushes the AirLink read buffer so leftover reset bytes are not read as the
            // reply to a later command.
            if (doReset)
            {
                _factory.Controller.AirLink.SendAirLinkCommand(StructPack.Pack("BHB", HciPacketType.Command, CommandOpcode.Reset, 0));
                Thread.Sleep(200);
                _factory.Controller.AirLink.AirLinkReadFlushBuffer();
            }

            // Connection and initialization happen on every Create, after any reset.
            _factory.Controller.ConnectAndInitialize();

            // The command set is bound to the controller of the first factory and is kept until
            // CloseDown.
            if (_airlinkUpdater == null)
                _airlinkUpdater = new AirlinkHciUpdaterCommands(_factory.Controller);

            return new BleControllerImpl(_factory.Controller, progress);
        }

        /// <summary>
        /// Gets the pic firmware version, <see cref="PicVersionInfo"/>. If the decode of the version info returns null, the method return false
        /// </summary>
        /// <returns>true if the version info decode was OK</returns>
        public bool hci_GetFirmwareVersion()
        {
            byte[] response = _airlinkUpdater.GetFirmwareVersion();
            if (response == null)
                return false;

            if (response[StatusIndex] != Ack)
                return false;

            _progress.UpdateReportProgress("Decoding firmware version");

            // Major and minor come from bytes 3 and 4; for example, bytes 2 and 7 give version
            // 2.7.
            var version = new Version(response[VersionIndex], response[VersionIndex + 1]);
            string firmwareName = DecodeFirmwareName(response);
            if (firmwareName == null)
                return false;

            // The decoded info is only logged; the caller gets nothing but the success flag.
            var pic = new PicVersionInfo(version, firmwareName);
            Logger.Debug("PIC firmware version response: {0}", pic);
            return true;
        }

        /// <summary>
        /// Start the PIC18 bootloader
        /// </summary>
        public void airlink_EnterPicBootloaderMode(TimeKeeper timeKeeper)
        {
            Logger.Debug("airlink_EnterPicBootloaderMode()");

            // Each step is timed under its own label. The HCI reader is stopped and the device
            // re-initialized before the raw AirLink exchange, so the exchange does not run
            // alongside the reader.
            using (timeKeeper.Add("  StopReader"))
            {
                _bleHostController.Hci.StopReader();
                _bleHostController.AirLink.Device.Initialize();
            }

            using (timeKeeper.Add("  CommandPic18Bootloader"))
            {
                // Stale input is flushed before the one-byte bootloader command is sent; no reply
                // is read.
                _bleHostController.AirLink.AirLinkReadFlushBuffer();
                _bleHostController.AirLink.SendAirLinkCommand((byte)HciPicOpcode.CommandPic18Bootloader);
            }

            // After a Reset-HCI command, the device may not actually be present in Device Manager.
            // So the next step, waiting up to ~10s for it to have appeared, will just continue regardless.
            using (timeKeeper.Add("  ForcePnPRescan"))
            {
                // In case the PIC bootloader device isn't already there yet, update PnP.
                // This is needed since we just uninstalled another version of the bootloader driver
                // and may want to re-install the new driver below.
                ForcePnPRescan();
            }


            // Wait for the boot-loader device to become enumerated; the USB driver will install it.
            using (timeKeeper.Add("  BootloaderPnpDeviceAvailable loop"))
            {
                // Polls up to 5 times and sleeps 2000 ms before each check, so about 10 s at most.
                // On success it returns from inside the timing scope; otherwise the loop ends and
                // the exception below is thrown.
                const int maxCount = 5;
                const int waitTime = 2000; // ms
                int count = 0;
                while (count < maxCount)
                {
                    Thread.Sleep(waitTime);

                    if (BootloaderPnpDeviceAvailable())
                    {
                        Logger.Debug("Boot-loader device is now available");
                        return;
                    }
                    Logger.Warn("Boot-loader device is not yet available after {0} / {1} tries", count + 1, maxCount);
                    count += 1;
                }
            }
            throw new PnpBootloaderDeviceUnavailableException("The boot-loader device wasn't available. Driver may not have finished installation.");
        }

        /// <summary>
        /// P/Invoke into the Windows Configuration Manager. The normal-flag constants and
        /// CR_SUCCESS are all 0.
        /// </summary>
        private static class NativeMethods
        {
            public const int CmLocateDevnodeNormal = 0;
            public const int CmReenumerateNormal = 0;
            public const int CrSuccess = 0;
            [System.Runtime.InteropServices.DllImport("CfgMgr32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
            public static extern int CM_Locate_DevNodeA (ref int pdnDevInst, string pDeviceId, int ulFlags);

            [System.Runtime.InteropServices.DllImport("CfgMgr32.dll", SetLastError = true)]
            public static extern int CM_Reenumerate_DevNode(int dnDevInst, int ulFlags);
        }

        /// <summary>
        /// Locating with a null device ID gives the root device node, and re-enumerating the root
        /// asks Windows to rescan for hardware. A failed locate skips the rescan without any error,
        /// and the result of the rescan is ignored.
        /// </summary>
        private static void ForcePnPRescan()
        {
            int hRootDevInst = 0;
            Logger.Debug("ForcePnPRescan()");
            if (NativeMethods.CM_Locate_DevNodeA(ref hRootDevInst, null, NativeMethods.CmLocateDevnodeNormal) == NativeMethods.CrSuccess)
            {
                NativeMethods.CM_Reenumerate_DevNode(hRootDevInst, NativeMethods.CmReenumerateNormal);
            }
        }

        /// <summary>
        /// Send the nRF reset command directly on the HCI
        /// </summary>
        public void hci_NrfReboot()
        {
            _airlinkUpdater.SendNrfReboot();
        }

        /// <summary>
        /// Send the nRF reset command on the AirLink
        /// </summary>
        public void airlink_NrfReboot()
        {
            // The reader thread is off for this scope. The raw reboot command is sent, and its
            // reply buffer is read and thrown away.
            using (new DisableReaderThread(_bleHostController))
            {
                _bleHostController.AirLink.SendAirLinkCommand((byte) HciPicOpcode.CommandNrfReboot);
                _progress.UpdateReportProgress("Flushing AirLink buffer");
                _bleHostController.AirLink.AirLinkReadBuffer();
            }
        }

        /// <summary>
        /// Get the nRF-are version
        /// </summary>
        /// <returns>true if the version info decode was OK</returns>
        public bool airlink_GetNrfVersion()
        {
            // Returns false both when no version comes back and when AirLinkException is thrown;
            // any other exception propagates.
            using (new DisableReaderThread(_bleHostController))
            {
                try
                {
                    Version version = _bleHostController.AirLink.GetNrfVersion(true);
                    if (version == null)
                    {
                        Logger.Warn("Could not get nRF version");
                        return false;
                    }
                    Logger.Debug("nRF version response: v{0}.{1}", version.Major, version.Minor);
                    return true;
                }
                catch (AirLinkException)
                {
                    return false;
                }
            }
        }

        public string GetPicSerialNumberDirect()
        {
            using (new DisableReaderThread(_bleHostController))
            {
                // The config-info reply must carry 9 bytes after the header, so it must be at
                // least 12 bytes long. A 16-bit flash address is read from it at byte 3.
                _bleHostController.AirLink.SendAirLinkCommand((byte)OpCode.CommandConfigurationGetInfo, (byte)0);
                byte[] buffer = _bleHostController.AirLink.AirLinkReadBuffer();
                ValidateResponse((byte)OpCode.CommandConfigurationGetInfo, 9, buffer);

                var flashAddress = BitConverter.ToUInt16(buffer, 3);

                // Packs opcode 0xA0, the value 5, that flash address and a count of 11. The reply
                // must carry 14 bytes after the header, so it must be at least 17 bytes long.
                byte[] request = StructPack.Pack("BBHB", OpCode.CommandFlashRead, (byte)5, flashAddress, (byte)11);

                _bleHostController.AirLink.SendAirLinkCommand(request.ToArray());
                byte[] flashInfoResponse = _bleHostController.AirLink.AirLinkReadBuffer();
                ValidateResponse((byte)OpCode.CommandFlashRead, 14, flashInfoResponse);

                // Bytes 4 to 13 (10 bytes) are decoded as ASCII. Any character that is not a digit
                // makes the method throw UpdaterException.
                var serial = Encoding.ASCII.GetString(flashInfoResponse.Skip(4).Take(10).ToArray());

                if (!serial.All(char.IsDigit))
                    throw new UpdaterException("The serial had illegal characters in it.");

                return serial;
            }
        }

        /// <summary>
        /// Send and extended HCI command to retrieve the serial number of the PIC. The serial number is the serial number of the PIC prefixed with the type
        /// </summary>
        /// <returns>The serial number of the pic prefixed with the type. The method can return null</returns>
        public string exthci_GetPicSerialNumber()
        {
            GenericResponse<string> response = _airlinkUpdater.GetPicSerialNumber();
            // A failed command maps to null rather than an exception, so callers must check the
            // result.
            return response.IsSuccess ? response.Data : null;
        }

        /// <summary>
        /// Send extended HCI commands to retrieve the import credentials of the PIC. This method can return null.
        /// </summary>
        public byte[] exthci_GetImportCredentials(byte[] picSerialNumber, byte blockNumber)
        {
            GenericResponse<byte[]> response = _airlinkUpdater.GetImportCredentials(picSerialNumber, blockNumber);
            return response.IsSuccess ? response.Data : null;
        }

        public bool exthci_PutImportCredentials(byte[] credentials)
        {
            return _airlinkUpdater.PutImportCredentials(credentials).IsSuccess;
        }

        public IEnumerable<CredentialInfo> hci_GetSupportedCredentials()
        {
            // The cast throws InvalidCastException if Hci does not implement IHciLayerEx. A failed
            // response yields an empty sequence, not null.
            var response = ((IHciLayerEx)_bleHostController.Hci).JalvivikGetSupportedCredentials();
            return response.IsSuccess ? response.CredentialInfo : Enumerable.Empty<CredentialInfo>();
        }

        /// <summary>
        /// length counts the bytes after a 3-byte header (opcode, status, one more byte), so data
        /// must hold at least 3 + length bytes; for example, length 9 needs 12. The checks run in
        /// order (null, too short, wrong opcode, no ACK), and each one throws UpdaterException.
        /// </summary>
        internal static void ValidateResponse(byte opcode, byte length, byte[] data)
        {
            if (data == null)
                throw new UpdaterException("No data returned. Possible timeout.");

            if (data.Length < 3 + length)
                throw new UpdaterException("Not enough data was returned. Corruption.");

            if (data[OpcodeIndex] != opcode)
                throw new UpdaterException("Response contained the wrong opcode. Expected: 0x{0:X}. Found 0x{1:X}", opcode, data[OpcodeIndex]);

            if (data[StatusIndex] != Ack)
                throw new UpdaterException("There was no ACK in the response.");
        }


        /// <summary>
        /// For length 10, the name runs from byte 5 up to the first NUL or the end of the buffer.
        /// For length 17, exactly 15 bytes from byte 5 are decoded with no NUL search. Any other
        /// length returns null, which hci_GetFirmwareVersion turns into false. Decoding uses the
        /// system default encoding.
        /// </summary>
        private static string DecodeFirmwareName(byte[] readBuffer)
        {
            int firmwareNameLength = readBuffer[LengthIndex];
            string firmwareName;
            switch (firmwareNameLength)
            {
                case AppNameLength:
                    {
                        // Find end of string
                        int i = FirmwareNameIndex;
                        for (; i < readBuffer.Length; i++)
                        {
                            if (readBuffer[i] == '\0') break;
                        }
                        int count = i - FirmwareNameIndex;
                        firmwareName = Encoding.Default.GetString(readBuffer, FirmwareNameIndex, count);
                    }
                    break;
                case BootloaderNameLength:
                    firmwareName = Encoding.Default.GetString(readBuffer, FirmwareNameIndex, BootloaderNameLength - 2);
                    break;

                default:
                    return null;
            }

            return firmwareName;
        }

        /// <summary>
        /// Disposes the shared device and factory and clears every static, so the next Create opens
        /// its devicePath from scratch.
        /// </summary>
        public static void CloseDown()
        {
            if (_device != null)
            {
                _device.Dispose();
                _device = null;
            }
            if (_factory != null)
            {
                _factory.Dispose();
                _factory = null;
            }
            _devicePath = null;
            _airlinkUpdater = null;
        }

        /// <summary>
        /// Goes through the static factory and device, not the instance field. The statics survive,
        /// so a later Create reuses them and calls Initialize again.
        /// </summary>
        public void Dispose()
        {
            _factory.Controller.Hci.StopReader();
            _device.Close();
        }

        /// <summary>
        /// Queries WMI for PnP entities whose DeviceID holds the bootloader VID/PID under the HID
        /// or the USB enumerator. The device counts as available only when exactly two entities
        /// match, so one match, or three, returns false.
        /// </summary>
        private static bool BootloaderPnpDeviceAvailable()
        {
            var query = new SelectQuery("Win32_PnPEntity");
            query.Condition = $"DeviceID LIKE '%HID\\\\VID_{BootloaderVid}&PID_{BootloaderPid}%' OR DeviceID LIKE '%USB\\\\VID_{BootloaderVid}&PID_{BootloaderPid}%'";

            using (var searcher = new ManagementObjectSearcher(query))
            {
                int uiNumberDevices = searcher.Get().Count;
                return uiNumberDevices == 2;
            }
        }

        /// <summary>
        /// Raw AirLink opcodes used only by GetPicSerialNumberDirect.
        /// </summary>
        private enum OpCode : byte
        {
            CommandConfigurationGetInfo = 0x90,
            CommandFlashRead = 0xA0
        }

    }
}
