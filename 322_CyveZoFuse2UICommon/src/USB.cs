/*
 * Connects the application to Windows device-change notifications and lists the devices currently
 * present under the USB enumerator. A caller registers a window handle with
 * RegisterForDeviceChange, then passes that window's messages to ProcessWindowsMessage, which
 * turns WM_DEVICECHANGE into one of three events that carry no device details. A subscriber that
 * needs details calls GetConnectedUSBDevice, which walks the SetupAPI device list and copies
 * registry properties into USBDevice objects. The single notification handle in _DeviceEventHandle
 * is shared by registration, unregistration and disposal; Dispose or the finalizer releases it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using static CyveZo.Fuse2.UICommon.USBWin32Wrapper;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Owns at most one device-notification registration at a time, held in _DeviceEventHandle and
    /// released when the object is disposed or finalized.
    /// </summary>
    public class USB : IDisposable
    {
        /// <summary>
        /// Compared against IntPtr.ToInt64(), so a 32-bit handle of -1 sign-extends to -1 and
        /// matches on both 32-bit and 64-bit processes.
        /// </summary>
        const long INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Size in bytes of the one unmanaged buffer that every property read shares. A property
        /// longer than this makes the read return false, so that property stays unset.
        /// </summary>
        const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Handle returned by RegisterDeviceNotification. IntPtr.Zero means nothing is registered,
        /// and both the unregister step and Dispose rely on that.
        /// </summary>
        IntPtr _DeviceEventHandle;

        public USB()
        {
        }

        ~USB()
        {
            // Unregistering still happens on the finalizer path because the notification handle is
            // an unmanaged resource, not a managed object.
            Dispose(false);
        }

        /// <summary>
        /// Unregisters any earlier handle first, so calling this again replaces the registration
        /// instead of leaking it. Returns false if that unregistration or the new registration
        /// fails. With IntPtr.Zero as the window, nothing is registered, any old handle is still
        /// removed, and the result is that of the unregistration (true when none was held).
        /// </summary>
        public bool RegisterForDeviceChange(IntPtr windowsHandle)
        {
            bool boolRetVal = UnregisterForDeviceChange();
            if (boolRetVal && windowsHandle != IntPtr.Zero)
            {
                // The filter sets only the size and the device type.
                // DEVICE_NOTIFY_ALL_INTERFACE_CLASSES makes Windows ignore the filter's class
                // GUID, so the window receives arrivals and removals for every device interface
                // class.
                DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterace = new DEV_BROADCAST_DEVICEINTERFACE();
                int size = Marshal.SizeOf(devBroadcastDeviceInterace);
                // dbcc_size must equal the marshalled size of the structure or the registration
                // call rejects the filter.
                devBroadcastDeviceInterace.dbcc_size = size;
                devBroadcastDeviceInterace.dbcc_devicetype = (int)DbchDeviceTypes.DBT_DEVTYP_DEVICEINTERFACE;
                IntPtr devBroadcastDeviceInteraceBuffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(devBroadcastDeviceInterace, devBroadcastDeviceInteraceBuffer, true);
                _DeviceEventHandle = RegisterDeviceNotification(windowsHandle, devBroadcastDeviceInteraceBuffer, (uint)(DbchConstsAndFlags.DEVICE_NOTIFY_WINDOW_HANDLE | DbchConstsAndFlags.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES));
                boolRetVal = !(_DeviceEventHandle == IntPtr.Zero);
                // The filter buffer is freed whether registration succeeded or not, and nothing
                // later reads it.
                Marshal.FreeHGlobal(devBroadcastDeviceInteraceBuffer);
            }
            return boolRetVal;
        }

        /// <summary>
        /// Returns true when no handle is held. The field is cleared even when
        /// UnregisterDeviceNotification fails, so a failed release is never retried and a later
        /// registration starts from a clean state.
        /// </summary>
        public bool UnregisterForDeviceChange()
        {
            bool boolRetVal = true;
            if (_DeviceEventHandle != IntPtr.Zero)
            {
                boolRetVal = UnregisterDeviceNotification(_DeviceEventHandle);
            }
            _DeviceEventHandle = IntPtr.Zero;
            return boolRetVal;
        }

        /// <summary>
        /// All three events pass EventArgs.Empty and fire synchronously on the thread that calls
        /// ProcessWindowsMessage. Subscribers learn only that something changed and must call
        /// GetConnectedUSBDevice to see which devices are present.
        /// </summary>
        public event EventHandler USBDeviceDetatched;
        public event EventHandler USBDeviceAttached;
        public event EventHandler USBDeviceChanged;

        /// <summary>
        /// Meant to be called for every message of the registered window. Messages other than
        /// WM_DEVICECHANGE leave handled unchanged, so the caller's own handling continues.
        /// </summary>
        public void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)DbchConstsAndFlags.WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    // wParam selects the event: 0x8000 raises USBDeviceAttached, 0x8004 raises
                    // USBDeviceDetatched, and any other value raises USBDeviceChanged.
                    case 0x8000: // DBT_DEVICEARRIVAL 
                        // lParam points to a broadcast header whose first 4-byte field is its
                        // size, so offset 4 is the device-type field. An arrival of any other
                        // type, such as a volume, is neither marked handled nor reported.
                        var s = (DbchDeviceTypes)Marshal.ReadInt32(lParam, 4);
                        if (s == DbchDeviceTypes.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            handled = true;
                            this.USBDeviceAttached?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                    case 0x8004: //DBT_DEVICEREMOVECOMPLETE 
                        // Same header check as for arrival: only removals of device interfaces set
                        // handled and raise the detach event.
                        s = (DbchDeviceTypes)Marshal.ReadInt32(lParam, 4);
                        if (s == DbchDeviceTypes.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            handled = true;
                            this.USBDeviceDetatched?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                    // This branch covers every other wParam value and never reads lParam. For
                    // DBT_DEVNODES_CHANGED, Windows passes zero there.
                    default: //DBT_DEVNODES_CHANGED and others
                        handled = true;
                        this.USBDeviceChanged?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns one USBDevice for each present device under the "USB" enumerator, across all
        /// setup classes, whose hardware ID can be read. Devices without a readable hardware ID are
        /// left out. If an exception is thrown, the devices gathered up to that point are still
        /// returned.
        /// </summary>
        public List<USBDevice> GetConnectedUSBDevice()
        {
            List<USBDevice> items = new List<USBDevice>();
            // The class GUID is left empty because DIGCF_ALLCLASSES tells SetupDiGetClassDevs to
            // ignore it.
            Guid guid = Guid.Empty;
            IntPtr buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
            IntPtr handleToDeviceInfo = IntPtr.Zero;
            try
            {
                // "USB" is passed as the enumerator, which limits the set to device nodes that the
                // USB bus enumerates. DIGCF_PRESENT drops devices that are installed but not
                // connected.
                handleToDeviceInfo = SetupDiGetClassDevs(ref guid, "USB", IntPtr.Zero, (uint)(DiFlags.DIGCF_ALLCLASSES | DiFlags.DIGCF_PRESENT));
                if (handleToDeviceInfo.ToInt64() != INVALID_HANDLE_VALUE)
                {
                    bool success = true;
                    uint i = 0;
                    WinErrors lastError = WinErrors.ERROR_SUCCESS;
                    // The loop asks for index 0, 1, 2 and so on until SetupDiEnumDeviceInfo
                    // returns false, which happens once the index passes the last device.
                    while (success)
                    {
                        USBDevice usbDevice = new USBDevice();
                        if (success)
                        {
                            uint returnLength = 0;
                            uint regPropType = 0;
                            SP_DEVINFO_DATA infoDev = new SP_DEVINFO_DATA();
                            // cbSize must hold the structure's size before each call, or
                            // SetupDiEnumDeviceInfo rejects the structure.
                            infoDev.cbSize = (uint)Marshal.SizeOf(infoDev);
                            success = SetupDiEnumDeviceInfo(handleToDeviceInfo, i, ref infoDev);
                            if (success)
                            {
                                // A size query with a null buffer and length 0. For a device that
                                // has a hardware ID, it fails with ERROR_INSUFFICIENT_BUFFER and
                                // writes the needed byte count to returnLength.
                                SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_HARDWAREID, ref regPropType, IntPtr.Zero, 0, ref returnLength);
                                lastError = (WinErrors)Marshal.GetLastWin32Error();
                                // A device is kept only when the size query reported
                                // ERROR_INSUFFICIENT_BUFFER, the ID fits in 1024 bytes and the
                                // real read succeeds. A device with no hardware ID, or a longer
                                // one, is skipped along with all its other properties.
                                if (lastError == WinErrors.ERROR_INSUFFICIENT_BUFFER && returnLength <= BUFFER_SIZE
                                    && SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_HARDWAREID, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                {
                                    // The hardware ID is a multi-string, and PtrToStringAuto stops
                                    // at the first null character, so only the first ID is stored.
                                    // CompatibleIds, LocationPath, LowerFilters and UpperFilters
                                    // are cut short the same way.
                                    usbDevice.HardwareId = Marshal.PtrToStringAuto(buffer);
                                    // Every later read reuses the buffer and overwrites
                                    // regPropType and returnLength, so ReadPropertyText always
                                    // gets the type and byte count of the property just read. A
                                    // read that fails leaves its USBDevice field at its default.
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_ADDRESS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Address = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_BUSNUMBER, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.BusNumber = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_BUSTYPEGUID, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.BusTypeGuid = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_CAPABILITIES, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Capabilities = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_CHARACTERISTICS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Characteristics = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_CLASS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        // Class and the other string-only properties bypass the
                                        // type switch and are read straight as text.
                                        usbDevice.Class = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_CLASSGUID, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.ClassGUID = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_COMPATIBLEIDS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.CompatibleIds = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_CONFIGFLAGS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.ConfigFlags = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_DEVICEDESC, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.DeviceDescription = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_DEVICE_POWER_DATA, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.DevicePowerData = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_DEVTYPE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.DeviceType = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_DRIVER, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Driver = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_ENUMERATOR_NAME, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.EnumeratorName = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_EXCLUSIVE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Exclusive = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_FRIENDLYNAME, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.FriendlyName = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_INSTALL_STATE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.InstallState = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_LEGACYBUSTYPE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.LegacyBusType = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_LOCATION_INFORMATION, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.LocationInformation = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_LOCATION_PATHS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.LocationPath = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_LOWERFILTERS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.LowerFilters = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_MFG, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Manufacturer = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.PhysicalDeviceObjectName = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_REMOVAL_POLICY, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.RemovalPolicy = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_REMOVAL_POLICY_HARDWARE_DEFAULT, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.RemovalPolicyHardwareDefault = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_REMOVAL_POLICY_OVERRIDE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.RemovalPolicyOverride = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_SECURITY, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Security = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_SECURITY_SDS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.SecurityDescriptor = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_SERVICE, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.Service = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_UI_NUMBER, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.UINumber = ReadPropertyText(buffer, regPropType, returnLength);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_UI_NUMBER_DESC_FORMAT, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.UINumberDescription = Marshal.PtrToStringAuto(buffer);
                                    }
                                    if (SetupDiGetDeviceRegistryProperty(handleToDeviceInfo, ref infoDev, (uint)SpdrpFlags.SPDRP_UPPERFILTERS, ref regPropType, buffer, BUFFER_SIZE, ref returnLength))
                                    {
                                        usbDevice.UpperFilters = Marshal.PtrToStringAuto(buffer);
                                    }
                                    // Reached only after the hardware ID read succeeded. Failures
                                    // of the optional property reads never stop a device from
                                    // being added.
                                    items.Add(usbDevice);
                                }
                            }
                        }
                        else
                        {
                            lastError = (WinErrors)Marshal.GetLastWin32Error();
                        }
                        // Incremented for every index tried, including the final failing one, so
                        // each device is visited exactly once.
                        i++;
                    }
                }
            }
            catch
            { }
            finally
            {
                // Runs on every path, including a swallowed exception, so the device list and the
                // shared buffer are released before the list is returned.
                SetupDiDestroyDeviceInfoList(handleToDeviceInfo);
                Marshal.FreeHGlobal(buffer);
            }
            return items;
        }

        // Renders a property by its registry type: DWORD as a number, binary as hex bytes,
        // and anything else as text.
        private static string ReadPropertyText(IntPtr buffer, uint regPropType, uint length)
        {
            // regPropType holds the registry type code set by the last read, and length is that
            // read's byte count. A DWORD holding 0x10 becomes "16". A binary value with length 2
            // and bytes 0x01, 0x0A becomes "01-0A".
            switch (regPropType)
            {
                case 4: // REG_DWORD
                    // Reads exactly 4 bytes whatever the length is, and casts to uint so values
                    // above int.MaxValue print without a minus sign.
                    return ((uint)Marshal.ReadInt32(buffer)).ToString();
                case 3: // REG_BINARY
                    byte[] bytes = new byte[length];
                    Marshal.Copy(buffer, bytes, 0, (int)length);
                    return BitConverter.ToString(bytes);
                default:
                    // REG_SZ and REG_MULTI_SZ both land here. A multi-string yields only its first
                    // entry, because reading stops at the first null character.
                    return Marshal.PtrToStringAuto(buffer);
            }
        }


        #region " IDisposable Support "
        /// <summary>
        /// Unregisters at once and suppresses the finalizer, so the finalizer does not run again
        /// for an object that is already cleaned up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not checked because the notification handle is the only
            // resource, and it is unmanaged. Both Dispose and the finalizer release it the same
            // way, and repeated calls are harmless since the handle is cleared after the first.
            UnregisterForDeviceChange();
        }
        #endregion
    }
}
