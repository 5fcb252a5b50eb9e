/*
 * Uses SetupAPI to find the interface paths of present Windows devices in a device class that a
 * subclass supplies, together with an optional vendor id filter. GetDeviceInfo opens a device
 * information set for the class. GetDevicePaths walks that set by index and reads each path with a
 * size-then-data call pair. Both public methods throw if the class id is left empty.
 */
namespace CyveZo.Ratatosk.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.Communication.Windows;


    public abstract class CommunicationDeviceWindowsEnumerator<TDevice> : CommunicationDeviceEnumerator<TDevice> where TDevice : CommunicationDevice
    {
        private const string VENDOR_ID_TOKEN = "vid";

        protected abstract Guid DeviceClassId { get; }

        /// <summary>
        /// When this is null or empty, every path is kept; otherwise a path must carry one of these
        /// ids right after its vid token.
        /// </summary>
        protected abstract string[] VendorIds { get; }


        public IEnumerable<string> GetDevicePaths(IntPtr devInfo)
        {
            if (this.DeviceClassId == Guid.Empty)
            {
                throw new CommunicationException("Device class id not specified for Communication Device of type " + typeof(TDevice).Name);
            }

            List<string> paths = new List<string>();
            uint memberIndex = 0;
            // Counts up from index 0 and ends at the first index for which
            // SetupDiEnumDeviceInterfaces fails, whatever the reason.
            while (true)
            {
                UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA deviceInterfaceData =
                    GetDeviceInterfaceData(devInfo, this.DeviceClassId, memberIndex);
                if (deviceInterfaceData == null)
                {
                    break;
                }
                uint requiredSize = GetRequiredSize(devInfo, deviceInterfaceData);
                string path = GetDevicePath(devInfo, requiredSize, deviceInterfaceData);
                if (path != null)
                {
                    if (VendorIds != null && VendorIds.Length > 0)
                    {
                        foreach (string pid in VendorIds)
                        {
                            // Only the first occurrence of the token is checked. The id must start
                            // one character after it: with vid_04d8 and the token at index i, 04d8
                            // must be found at i + 4. The separator character itself is not
                            // checked.
                            int index = path.IndexOf(VENDOR_ID_TOKEN, StringComparison.OrdinalIgnoreCase);
                            if (index >= 0)
                            {
                                if (path.IndexOf(pid, index, StringComparison.OrdinalIgnoreCase) == index + VENDOR_ID_TOKEN.Length + 1)
                                {
                                    paths.Add(path);
                                    // Stops at the first matching id, so a path is added at most
                                    // once.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        paths.Add(path);
                    }
                }
                memberIndex += 1;
            }

            return paths;
        }

        public IntPtr GetDeviceInfo()
        {
            if (this.DeviceClassId == Guid.Empty)
            {
                throw new CommunicationException("Device class id not specified for Communication Device of type " + typeof(TDevice).Name);
            }

            Guid guid = this.DeviceClassId;
            IntPtr devInfo = UnsafeNativeMethods.SetupDiGetClassDevs(
                ref guid,
                null,
                IntPtr.Zero,
                UnsafeNativeMethods.DIGCF_PRESENT | UnsafeNativeMethods.DIGCF_DEVICEINTERFACE);
            // Read right after the call so that later calls cannot overwrite the error code.
            int lastError = Marshal.GetLastWin32Error();
            if (devInfo == UnsafeNativeMethods.INVALID_HANDLE_VALUE)
            {
                throw new WindowsCommunicationException("Call to SetupDiGetClassDevs() failed.", lastError);
            }

            return devInfo;
        }


        private static UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA GetDeviceInterfaceData(IntPtr devInfo, Guid deviceClass, uint instance)
        {
            UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA();
            deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);
            bool success = UnsafeNativeMethods.SetupDiEnumDeviceInterfaces(
                devInfo,
                null,
                ref deviceClass,
                instance,
                deviceInterfaceData);
            if (!success)
            {
                return null;
            }

            return deviceInterfaceData;
        }

        /// <summary>
        /// The first call passes no buffer and is expected to fail with ERROR_INSUFFICIENT_BUFFER
        /// while filling in the needed size. Any other failure throws.
        /// </summary>
        private static uint GetRequiredSize(IntPtr devInfo, UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            uint requiredSize;
            bool success = UnsafeNativeMethods.SetupDiGetDeviceInterfaceDetail(
                devInfo, deviceInterfaceData, IntPtr.Zero, 0, out requiredSize, null);
            int lastError = Marshal.GetLastWin32Error();
            if (!success && lastError != UnsafeNativeMethods.ERROR_INSUFFICIENT_BUFFER)
            {
                throw new WindowsCommunicationException("Call to SetupDiGetDeviceInterfaceDetail() failed.", lastError);
            }
            return requiredSize;
        }

        private static string GetDevicePath(IntPtr devInfo, uint requiredSize, UnsafeNativeMethods.SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            IntPtr pDevInterfaceDetail = IntPtr.Zero;
            try
            {
                pDevInterfaceDetail = Marshal.AllocHGlobal((int)requiredSize);
                UnsafeNativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA data = new UnsafeNativeMethods.SP_DEVICE_INTERFACE_DETAIL_DATA();
                // cbSize must be the size of the detail structure, not of the buffer. That
                // structure is a 4-byte field plus one character: 8 bytes on 64-bit because of
                // padding, and 6 bytes on 32-bit with two-byte characters.
                if (IntPtr.Size == 8) // 64 bit
                    data.cbSize = 8;
                else
                    data.cbSize = (uint)(4 + Marshal.SystemDefaultCharSize);
                Marshal.StructureToPtr(data, pDevInterfaceDetail, false);
                bool success = UnsafeNativeMethods.SetupDiGetDeviceInterfaceDetail(
                    devInfo, deviceInterfaceData, pDevInterfaceDetail, requiredSize, out requiredSize, null);
                int lastError = Marshal.GetLastWin32Error();
                if (!success)
                {
                    throw new WindowsCommunicationException("Call to SetupDiGetDeviceInterfaceDetail() failed.", lastError);
                }

                // The path is the null-terminated string that starts right after the 4-byte cbSize
                // field.
                return Marshal.PtrToStringAuto(pDevInterfaceDetail + Marshal.SizeOf(typeof(uint)));
            }
            finally
            {
                if (pDevInterfaceDetail != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pDevInterfaceDetail);
                }
            }
        }
    }
}
