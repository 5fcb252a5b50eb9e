using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace CyveZo.Nibelung.Device.USB
{
    /// <summary>
    /// The Windows calls the device layer makes: SetupAPI and the configuration manager to find
    /// the dongle, kernel32 to open its interfaces and HID pipes, WinUSB for its bulk pipes.
    /// </summary>
    internal static class NativeMethods
    {
        public static readonly IntPtr InvalidHandle = new IntPtr(-1);

        public enum USBD_PIPE_TYPE
        {
            UsbdPipeTypeControl,
            UsbdPipeTypeIsochronous,
            UsbdPipeTypeBulk,
            UsbdPipeTypeInterrupt,
        }

        public enum PowerPolicyType : uint
        {
            AUTO_SUSPEND = 0x81,
            SUSPEND_DELAY = 0x83,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINUSB_PIPE_INFORMATION
        {
            public USBD_PIPE_TYPE PipeType;
            public byte PipeId;
            public ushort MaximumPacketSize;
            public byte Interval;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVICE_INTERFACE_DATA_DETAIL
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_CLASSINSTALL_HEADER
        {
            public int cbSize;
            public int InstallFunction;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public int StateChange;
            public int Scope;
            public int HwProfile;
        }

        public enum SPDRP : uint
        {
            SPDRP_DEVICEDESC = 0x00,
            SPDRP_HARDWAREID = 0x01,
        }

        /// <summary>
        /// The result codes of the configuration manager (CR_*).
        /// </summary>
        public enum CfgMgrStatusCode : uint
        {
            CR_SUCCESS = 0x00,
            CR_DEFAULT = 0x01,
            CR_OUT_OF_MEMORY = 0x02,
            CR_INVALID_POINTER = 0x03,
            CR_INVALID_FLAG = 0x04,
            CR_INVALID_DEVNODE = 0x05,
            CR_NO_SUCH_DEVNODE = 0x0D,
            CR_FAILURE = 0x13,
            CR_NO_SUCH_VALUE = 0x25,
            CR_ACCESS_DENIED = 0x33,
        }

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
                                                              int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
                                                                  IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize,
                                                                  ref int requiredSize, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDeviceRegistryPropertyW")]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, SPDRP property,
                                                                   out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize,
                                                                   out uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, IntPtr deviceInfoData, IntPtr classInstallParams, int classInstallParamsSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiCallClassInstaller(uint installFunction, IntPtr deviceInfoSet, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern CfgMgrStatusCode CM_Get_DevNode_Status(ref int status, ref int problemNumber, int devInst, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern uint CMP_WaitNoPendingInstallEvents(uint timeOut);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess desiredAccess,
                                                       [MarshalAs(UnmanagedType.U4)] FileShare shareMode, IntPtr securityAttributes,
                                                       [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
                                                       [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern unsafe bool ReadFile(SafeFileHandle file, byte[] buffer, int numberOfBytesToRead, out int numberOfBytesRead, NativeOverlapped* overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern unsafe bool WriteFile(SafeFileHandle file, byte[] buffer, int numberOfBytesToWrite, out int numberOfBytesWritten, NativeOverlapped* overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_Initialize(SafeFileHandle deviceHandle, ref IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_Free(IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_QueryInterfaceSettings(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, ref USB_INTERFACE_DESCRIPTOR usbAltInterfaceDescriptor);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_QueryPipe(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, byte pipeIndex, ref WINUSB_PIPE_INFORMATION pipeInformation);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_SetPipePolicy(SafeWinUsbHandle interfaceHandle, byte pipeId, int policyType, int valueLength, ref byte value);

        [DllImport("winusb.dll", SetLastError = true, EntryPoint = "WinUsb_SetPipePolicy")]
        public static extern bool WinUsb_SetPipePolicy1(SafeWinUsbHandle interfaceHandle, byte pipeId, int policyType, int valueLength, ref int value);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_SetPowerPolicy(SafeWinUsbHandle interfaceHandle, PowerPolicyType policyType, uint valueLength, IntPtr value);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_FlushPipe(SafeWinUsbHandle interfaceHandle, byte pipeId);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_ReadPipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, ref int lengthTransferred, IntPtr overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern unsafe bool WinUsb_ReadPipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, IntPtr lengthTransferred, NativeOverlapped* overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern bool WinUsb_WritePipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, ref int lengthTransferred, IntPtr overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        public static extern unsafe bool WinUsb_GetOverlappedResult(SafeWinUsbHandle interfaceHandle, NativeOverlapped* overlapped, out int numberOfBytesTransferred, bool wait);
    }
}
