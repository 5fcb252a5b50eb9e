using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The Win32 device-notification (user32) and device-enumeration (setupapi) calls USB makes.
    /// </summary>
    public static class USBWin32Wrapper
    {
        public enum DbchDeviceTypes
        {
            DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
        }

        public enum DbchConstsAndFlags
        {
            DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
            DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004,
            WM_DEVICECHANGE = 0x0219,
        }

        [Flags]
        public enum DiFlags : uint
        {
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
        }

        public enum SpdrpFlags : uint
        {
            SPDRP_DEVICEDESC = 0x00,
            SPDRP_HARDWAREID = 0x01,
            SPDRP_COMPATIBLEIDS = 0x02,
            SPDRP_SERVICE = 0x04,
            SPDRP_CLASS = 0x07,
            SPDRP_CLASSGUID = 0x08,
            SPDRP_DRIVER = 0x09,
            SPDRP_CONFIGFLAGS = 0x0A,
            SPDRP_MFG = 0x0B,
            SPDRP_FRIENDLYNAME = 0x0C,
            SPDRP_LOCATION_INFORMATION = 0x0D,
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0E,
            SPDRP_CAPABILITIES = 0x0F,
            SPDRP_UI_NUMBER = 0x10,
            SPDRP_UPPERFILTERS = 0x11,
            SPDRP_LOWERFILTERS = 0x12,
            SPDRP_BUSTYPEGUID = 0x13,
            SPDRP_LEGACYBUSTYPE = 0x14,
            SPDRP_BUSNUMBER = 0x15,
            SPDRP_ENUMERATOR_NAME = 0x16,
            SPDRP_SECURITY = 0x17,
            SPDRP_SECURITY_SDS = 0x18,
            SPDRP_DEVTYPE = 0x19,
            SPDRP_EXCLUSIVE = 0x1A,
            SPDRP_CHARACTERISTICS = 0x1B,
            SPDRP_ADDRESS = 0x1C,
            SPDRP_UI_NUMBER_DESC_FORMAT = 0x1D,
            SPDRP_DEVICE_POWER_DATA = 0x1E,
            SPDRP_REMOVAL_POLICY = 0x1F,
            SPDRP_REMOVAL_POLICY_HARDWARE_DEFAULT = 0x20,
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x21,
            SPDRP_INSTALL_STATE = 0x22,
            SPDRP_LOCATION_PATHS = 0x23,
        }

        public enum WinErrors
        {
            ERROR_SUCCESS = 0,
            ERROR_INSUFFICIENT_BUFFER = 122,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, ref uint propertyRegDataType, IntPtr propertyBuffer, uint propertyBufferSize, ref uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
    }
}
