using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// The WinUSB and kernel32 calls the WinUSB device makes.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class NativeMethods
    {
        internal enum USBD_PIPE_TYPE
        {
            UsbdPipeTypeControl,
            UsbdPipeTypeIsochronous,
            UsbdPipeTypeBulk,
            UsbdPipeTypeInterrupt
        }

        internal enum PowerPolicyType : uint
        {
            AUTO_SUSPEND = 0x81,
            SUSPEND_DELAY = 0x83
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct USB_INTERFACE_DESCRIPTOR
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
        internal struct WINUSB_PIPE_INFORMATION
        {
            public USBD_PIPE_TYPE PipeType;
            public byte PipeId;
            public ushort MaximumPacketSize;
            public byte Interval;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccess desiredAccess, [MarshalAs(UnmanagedType.U4)] FileShare shareMode, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Initialize(SafeFileHandle deviceHandle, ref IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_Free(IntPtr interfaceHandle);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryInterfaceSettings(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, ref USB_INTERFACE_DESCRIPTOR usbAltInterfaceDescriptor);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_QueryPipe(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, byte pipeIndex, ref WINUSB_PIPE_INFORMATION pipeInformation);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_SetPipePolicy(SafeWinUsbHandle interfaceHandle, byte pipeId, int policyType, int valueLength, ref byte value);

        [DllImport("winusb.dll", EntryPoint = "WinUsb_SetPipePolicy", SetLastError = true)]
        internal static extern bool WinUsb_SetPipePolicy1(SafeWinUsbHandle interfaceHandle, byte pipeId, int policyType, int valueLength, ref int value);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_SetPowerPolicy(SafeWinUsbHandle interfaceHandle, PowerPolicyType policyType, int valueLength, IntPtr value);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_FlushPipe(SafeWinUsbHandle interfaceHandle, byte pipeId);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_WritePipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, ref int lengthTransferred, IntPtr overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern bool WinUsb_ReadPipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, ref int lengthTransferred, IntPtr overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern unsafe bool WinUsb_ReadPipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, int bufferLength, IntPtr lengthTransferred, NativeOverlapped* overlapped);

        [DllImport("winusb.dll", SetLastError = true)]
        internal static extern unsafe bool WinUsb_GetOverlappedResult(SafeWinUsbHandle interfaceHandle, NativeOverlapped* overlapped, out int numberOfBytesTransferred, bool wait);
    }
}
