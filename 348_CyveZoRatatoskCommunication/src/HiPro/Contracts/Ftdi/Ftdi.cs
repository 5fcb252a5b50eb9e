/*
 * Wraps the FTD2XX native driver for a single FTDI device. The constructor loads the library, the
 * enumeration methods list attached devices, OpenByIndex opens one device as a 9600-baud link with
 * 8 data bits, one stop bit and no parity, and the other methods read, write, reset and tune that
 * open device. The only per-device state is the handle _ftHandle, which OpenByIndex sets and Close
 * or a successful CyclePort clears. With no handle held, Read, Write, GetRxBytesAvailable and
 * SetBaudRate throw InvalidOperationException, while the reset, configuration and info methods
 * return FtOtherError instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace CyveZo.Ratatosk.Communication.HiPro.Contracts.Ftdi
{
    /// <summary>
    /// Holds at most one open device handle at a time, so a second OpenByIndex call overwrites
    /// _ftHandle without closing the earlier handle.
    /// </summary>
    internal sealed class Ftdi
    {
        [DllImport("kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Module handle returned by LoadLibrary in the constructor; the finaliser frees it and
        /// resets it to zero, and GetDeviceType and GetDescription return FtOtherError while it is
        /// zero.
        /// </summary>
        private IntPtr _ftd2XxDll;

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern FtdiStatus FT_CreateDeviceInfoList(ref uint numdevs); // Unmanaged functions must use unsigned data types

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern FtdiStatus FT_GetDeviceInfoDetail(uint index, ref uint flags, ref FtDevice chiptype, ref uint id, ref uint locid, byte[] serialnumber, byte[] description, ref IntPtr ftHandle);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern FtdiStatus FT_Open(uint index, ref IntPtr ftHandle);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern FtdiStatus FT_Close(IntPtr ftHandle);

        /// <summary>
        /// The functions from here on are declared as returning int, so each public wrapper casts
        /// the result to FtdiStatus; the functions above return FtdiStatus directly.
        /// </summary>
        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_Read(IntPtr ftHandle, [In, Out] byte[] lpBuffer, uint dwBytesToRead, [In, Out] ref uint lpdwBytesReturned);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_Write(IntPtr ftHandle, [In, Out] byte[] lpBuffer, uint dwBytesToWrite, [In, Out] ref uint lpdwBytesWritten);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_GetQueueStatus(IntPtr ftHandle, [In, Out] ref uint lpdwAmountInRxQueue);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetBaudRate(IntPtr ftHandle, uint dwBaudRate);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetDataCharacteristics(IntPtr ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetFlowControl(IntPtr ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_ResetDevice(IntPtr ftHandle);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_ResetPort(IntPtr ftHandle);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_CyclePort(IntPtr ftHandle);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_Rescan();

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetTimeouts(IntPtr ftHandle, uint dwReadTimeout, uint dwWriteTimeout);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_GetDeviceInfo(IntPtr ftHandle, ref FtDevice pftType, ref uint lpdwId, byte[] pcSerialNumber, byte[] pcDescription, IntPtr pvDummy);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetDeadmanTimeout(IntPtr ftHandle, uint dwDeadmanTimeout);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_SetLatencyTimer(IntPtr ftHandle, byte ucLatency);

        [DllImport("FTD2XX.DLL", CallingConvention = CallingConvention.StdCall)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int FT_GetLatencyTimer(IntPtr ftHandle, ref byte ucLatency);

        // Finaliser
        ~Ftdi()
        {
            // Runs only when the garbage collector finalises the object. It frees the library
            // module but does not call Close, so callers close the device themselves beforehand.
            FreeLibrary(_ftd2XxDll);
            _ftd2XxDll = IntPtr.Zero;
        }

        // Variables
        private IntPtr _ftHandle = IntPtr.Zero;

        /// <summary>
        /// Loads the driver explicitly, so a missing driver is reported as an
        /// InvalidOperationException when this object is constructed rather than when the first
        /// native call is made.
        /// </summary>
        public Ftdi()
        {
            //	Load the DLL dynamically
            _ftd2XxDll = LoadLibrary("FTD2XX.DLL");
            if (_ftd2XxDll == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to load FTD2XX.DLL. Is the HiPro driver installed?");
            }
        }

        /// <summary>
        /// True from a successful OpenByIndex until Close, or until a CyclePort whose close also
        /// succeeds.
        /// </summary>
        public bool IsLocked
        {
            get { return _ftHandle != IntPtr.Zero; }
        }


        // To get number of devices connected - must be called before GetDeviceList(List<FtDeviceInfoNode> deviceList)
        public FtdiStatus GetNumberOfDevices(ref uint devCount)
        {
            // The native call fills devCount and also builds the driver's internal device list,
            // which FT_GetDeviceInfoDetail reads by index.
            FtdiStatus ftStatus = FT_CreateDeviceInfoList(ref devCount);
            return (ftStatus);
        }


        // To get the list of devices currently connected
        public FtdiStatus GetDeviceList(List<FtDeviceInfoNode> deviceList)
        {
            // Rebuilds the native list itself, so the count it walks is current even if
            // GetNumberOfDevices was never called.
            uint nDevices = 0;
            FtdiStatus ftStatus = FT_CreateDeviceInfoList(ref nDevices);
            // Fixed sizes of 16 and 64 bytes for the serial number and description; the same two
            // buffers are reused for every device in the loop.
            byte[] serialNumberBuffer = new byte[16];
            byte[] descriptionBuffer = new byte[64];

            // When no devices are found the caller's list is left exactly as it was passed in, not
            // emptied, and the status of FT_CreateDeviceInfoList is returned.
            if (nDevices > 0)
            {
                if (deviceList.Count != 0)
                {
                    deviceList.Clear();
                }

                for (uint index = 0; index < nDevices; index++)
                {
                    FtDeviceInfoNode deviceInfo = new FtDeviceInfoNode();

                    // Allocate storage for list based on numDevs
                    ftStatus = FT_GetDeviceInfoDetail(index, ref deviceInfo.Flags, ref deviceInfo.Type, ref deviceInfo.Id, ref deviceInfo.LocId, serialNumberBuffer, descriptionBuffer, ref deviceInfo.FtHandle);
                    // The whole buffer is decoded as ASCII and then cut at the first NUL. For
                    // example, bytes "AB12" followed by twelve zero bytes give "AB12"; if there is
                    // no NUL the full 16 or 64 characters are kept.
                    deviceInfo.SerialNumber = Encoding.ASCII.GetString(serialNumberBuffer);
                    deviceInfo.Description = Encoding.ASCII.GetString(descriptionBuffer);

                    int size = deviceInfo.SerialNumber.IndexOf('\0');
                    if (size != -1)
                    {
                        deviceInfo.SerialNumber = deviceInfo.SerialNumber.Substring(0, size);
                    }

                    size = deviceInfo.Description.IndexOf('\0');
                    if (size != -1)
                    {
                        deviceInfo.Description = deviceInfo.Description.Substring(0, size);
                    }

                    deviceList.Add(deviceInfo);
                }
            }

            // Only the status of the last FT_GetDeviceInfoDetail call is returned, so an error on
            // an earlier index is overwritten by later ones.
            return (ftStatus);
        }

        //  To open for access and current usage by giving the index value
        public FtdiStatus OpenByIndex(uint index)
        {
            // The handle is written directly into _ftHandle, so a failed open also discards any
            // handle held before this call.
            FtdiStatus ftStatus = FT_Open(index, ref _ftHandle);
            if (ftStatus != 0)
            {
                _ftHandle = IntPtr.Zero;
            }

            // Failure is reported by throwing, not by returning a status, whether the status was
            // non-zero or the driver returned a zero handle with status zero.
            if (_ftHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException($"Failed to open HiPro device with index {index}.");
            }

            // Fixed line setup of 8 data bits, one stop bit, no parity and no flow control; 0x11
            // and 0x13 are only passed as the XON and XOFF arguments. The results of these two
            // calls are discarded and only the baud-rate status is returned.
            FT_SetDataCharacteristics(_ftHandle, 8, (byte)StopBits.One, (byte)Parity.None);
            FT_SetFlowControl(_ftHandle, (ushort)FlowControl.None, 0x11, 0x13);
            return (FtdiStatus)FT_SetBaudRate(_ftHandle, 9600);
        }

        // To close a device and release from access
        public FtdiStatus Close()
        {
            // Closing without an open handle is a no-op that reports FtOK, so Close can be called
            // more than once.
            if (_ftHandle == IntPtr.Zero)
            {
                return FtdiStatus.FtOK;
            }

            // The handle is cleared even if FT_Close reports an error, so IsLocked turns false
            // either way.
            FtdiStatus ftStatus = FT_Close(_ftHandle);
            _ftHandle = IntPtr.Zero;
            return (ftStatus);
        }

        // To read a port or protocol directly
        public FtdiStatus Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (_ftHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device has not been locked.");
            }

            return (FtdiStatus)FT_Read(_ftHandle, dataBuffer, numBytesToRead, ref numBytesRead);
        }

        /// <summary>
        /// Reads into a temporary array of numBytesToRead bytes and keeps only the bytes actually
        /// read. For example, asking for 10 bytes when 4 arrive gives a 4-character string.
        /// </summary>
        public FtdiStatus Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (_ftHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device has not been locked.");
            }

            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            dataBuffer = string.Empty;
            byte[] localBuffer = new byte[numBytesToRead];
            if (_ftHandle == IntPtr.Zero)
            {
                return (ftStatus);
            }

            ftStatus = (FtdiStatus)FT_Read(_ftHandle, localBuffer, numBytesToRead, ref numBytesRead);
            // Bytes above 0x7F do not survive ASCII decoding, so binary data goes through the
            // byte[] overload instead.
            dataBuffer = Encoding.ASCII.GetString(localBuffer);
            dataBuffer = dataBuffer.Substring(0, (int)numBytesRead);
            return (ftStatus);
        }

        // To write a port or protocol directly
        public FtdiStatus Write(byte[] dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            if (_ftHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device has not been locked.");
            }

            return (FtdiStatus)FT_Write(_ftHandle, dataBuffer, numBytesToWrite, ref numBytesWritten);
        }

        // To write a string directly
        public FtdiStatus Write(string dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            if (_ftHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("Device has not been locked.");
            }

            // The full string is encoded, but the number of bytes sent is numBytesToWrite as given
            // by the caller, not the length of the encoded array.
            byte[] localBuffer = Encoding.ASCII.GetBytes(dataBuffer);
            return (FtdiStatus)FT_Write(_ftHandle, localBuffer, numBytesToWrite, ref numBytesWritten);
        }

        //  To reset the port or protocol
        public FtdiStatus ResetDevice()
        {
            // Unlike Read and Write, these reset methods return FtOtherError instead of throwing
            // when no device is open.
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_ResetDevice(_ftHandle);
            }

            return (ftStatus);
        }

        // To reset the port or protocol
        public FtdiStatus ResetPort()
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_ResetPort(_ftHandle);
            }

            return (ftStatus);
        }

        // To cycle the port or protocol
        public FtdiStatus CyclePort()
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                // A cycled port ends with the device closed. The handle is cleared only when both
                // the cycle and the close succeed, otherwise the method returns the failing status
                // with the handle kept.
                ftStatus = (FtdiStatus)FT_CyclePort(_ftHandle);
                if (ftStatus == FtdiStatus.FtOK)
                {
                    ftStatus = FT_Close(_ftHandle);
                    if (ftStatus == FtdiStatus.FtOK)
                    {
                        _ftHandle = IntPtr.Zero;
                    }
                }
            }

            return (ftStatus);
        }

        //  To perform a virtual re-scan for attatched devices, forcing drivers to reloaded and new
        //  device inserted to be detected
        public FtdiStatus Rescan()
        {
            // Needs no open handle and does not touch _ftHandle.
            return (FtdiStatus)FT_Rescan();
        }

        // To get the device type for the device
        public FtdiStatus GetDeviceType(ref FtDevice deviceType)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;

            if (_ftd2XxDll == IntPtr.Zero)
                return (ftStatus);

            uint deviceId = 0;
            byte[] serialNumber = new byte[16];
            byte[] description = new byte[64];
            // The type is reset to FtDeviceUnknown before the handle check, so with no open device
            // the caller gets FtDeviceUnknown along with FtOtherError.
            deviceType = FtDevice.FtDeviceUnknown;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_GetDeviceInfo(_ftHandle, ref deviceType, ref deviceId, serialNumber, description, IntPtr.Zero);
            }

            return (ftStatus);
        }

        // Gets the device description for a FTDI device
        public FtdiStatus GetDescription(out string description)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            description = string.Empty;

            if (_ftd2XxDll == IntPtr.Zero)
                return (ftStatus);

            uint deviceId = 0;
            FtDevice deviceType = FtDevice.FtDeviceUnknown;
            byte[] serialNumber = new byte[16];
            byte[] descr = new byte[64];

            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_GetDeviceInfo(_ftHandle, ref deviceType, ref deviceId, serialNumber, descr, IntPtr.Zero);
                description = Encoding.ASCII.GetString(descr);
                // Cuts the 64-byte buffer at its first NUL, so a reply such as "USB Device" padded
                // with zeros becomes "USB Device".
                description = description.Substring(0, description.IndexOf('\0'));
            }
            return (ftStatus);
        }

        // Get the number of bytes available to be read
        public FtdiStatus GetRxBytesAvailable(ref uint rxQueue)
        {
            // Reports how many received bytes are waiting in the driver's queue, which a caller
            // can use to size the next Read.
            if (!(_ftHandle != IntPtr.Zero)) throw new InvalidOperationException("Device has not been locked.");

            return (FtdiStatus)FT_GetQueueStatus(_ftHandle, ref rxQueue);
        }

        // To set the baud rate for the device
        public FtdiStatus SetBaudRate(uint baudRate)
        {
            if (_ftHandle == IntPtr.Zero) throw new InvalidOperationException("Device has not been locked.");

            return (FtdiStatus)FT_SetBaudRate(_ftHandle, baudRate);
        }

        // To set the data characteristics for the device
        public FtdiStatus SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_SetDataCharacteristics(_ftHandle, dataBits, stopBits, parity);
            }

            return (ftStatus);
        }

        //  To set the flow control for the device
        public FtdiStatus SetFlowControl(ushort flowControl, byte xon, byte xoff)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_SetFlowControl(_ftHandle, flowControl, xon, xoff);
            }

            return (ftStatus);
        }

        // To set the read and write timeouts for the device
        public FtdiStatus SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_SetTimeouts(_ftHandle, readTimeout, writeTimeout);
            }
            return (ftStatus);
        }

        // To set the deadman timeout for the device
        public FtdiStatus SetDeadmanTimeout(uint deadmanTimeout)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                ftStatus = (FtdiStatus)FT_SetDeadmanTimeout(_ftHandle, deadmanTimeout);
            }
            return (ftStatus);
        }

        // To set latency  for the device
        public FtdiStatus SetLatency(byte latency)
        {
            FtdiStatus ftStatus = FtdiStatus.FtOtherError;
            if (_ftHandle != IntPtr.Zero)
            {
                FtDevice deviceType = FtDevice.FtDeviceUnknown;
                // The status of the type lookup is ignored. If the lookup fails the type stays
                // FtDeviceUnknown, and the requested latency is then used unchanged.
                GetDeviceType(ref deviceType);

                bool device_has_bug;

                // Device types FtDevice232B and FtDevice2232 get a minimum latency of 2. A
                // requested 0 or 1 is raised to 2, while 5 passes unchanged; every other type
                // takes the value as given.
                if (deviceType == FtDevice.FtDevice232B || deviceType == FtDevice.FtDevice2232)
                {
                    device_has_bug = true;
                }
                else
                {
                    device_has_bug = false;
                }

                if (device_has_bug && (latency < 2))
                    latency = 2;
                ftStatus = (FtdiStatus)FT_SetLatencyTimer(_ftHandle, latency);
            }
            return (ftStatus);
        }

        /// <summary>
        /// Turns a driver status, and then a separate FtError condition, into an FtdiException with
        /// a readable message.
        /// </summary>
        private void ErrorHandler(FtdiStatus ftdiStatus, FtError ftErrorCondition)
        {
            switch (ftdiStatus)
            {
                case FtdiStatus.FtDeviceNotFound:
                    throw new FtdiException("FTDI device not found.");
                case FtdiStatus.FtDeviceNotOpened:
                    throw new FtdiException("FTDI device not opened.");
                case FtdiStatus.FtDeviceNotOpenedForErase:
                    throw new FtdiException("FTDI device not opened for erase.");
                case FtdiStatus.FtDeviceNotOpenedForWrite:
                    throw new FtdiException("FTDI device not opened for write.");
                case FtdiStatus.FtEepromEraseFailed:
                    throw new FtdiException("Failed to erase FTDI device EEPROM.");
                case FtdiStatus.FtEepromNotPresent:
                    throw new FtdiException("No EEPROM fitted to FTDI device.");
                case FtdiStatus.FtEepromNotProgrammed:
                    throw new FtdiException("FTDI device EEPROM not programmed.");
                case FtdiStatus.FtEepromReadFailed:
                    throw new FtdiException("Failed to read FTDI device EEPROM.");
                case FtdiStatus.FtEepromWriteFailed:
                    throw new FtdiException("Failed to write FTDI device EEPROM.");
                case FtdiStatus.FtFailedToWriteDevice:
                    throw new FtdiException("Failed to write to FTDI device.");
                case FtdiStatus.FtInsufficientResources:
                    throw new FtdiException("Insufficient resources.");
                case FtdiStatus.FtInvalidArgs:
                    throw new FtdiException("Invalid arguments for FTD2XX function call.");
                case FtdiStatus.FtInvalidBaudRate:
                    throw new FtdiException("Invalid Baud rate for FTDI device.");
                case FtdiStatus.FtInvalidHandle:
                    throw new FtdiException("Invalid handle for FTDI device.");
                case FtdiStatus.FtInvalidParameter:
                    throw new FtdiException("Invalid parameter for FTD2XX function call.");
                case FtdiStatus.FtIoError:
                    throw new FtdiException("FTDI device IO error.");
                case FtdiStatus.FtOK:
                default:
                    // Reached for FtOK and for any status without its own case. It returns quietly
                    // when the condition is FtNoError, and also when the condition is not one of
                    // the three listed below.
                    if (ftErrorCondition == FtError.FtNoError) return;
                    switch (ftErrorCondition)
                    {
                        case FtError.FtIncorrectDevice:
                            throw new FtdiException("The current device type does not match the EEPROM structure.");
                        case FtError.FtInvalidBitmode:
                            throw new FtdiException("The requested bit mode is not valid for the current device.");
                        case FtError.FtBufferSize:
                            throw new FtdiException("The supplied buffer is not big enough.");
                    }

                    break;
                // Case order has no effect in a C# switch: FtOtherError has its own label, so it
                // throws here instead of reaching the default branch above.
                case FtdiStatus.FtOtherError:
                    throw new FtdiException("An unexpected error has occurred when trying to communicate with the FTDI device.");
            }
        }
    }
}
