// Stand-in for the kernel32 device calls (CreateFile, DeviceIoControl) that the SpeedLink
// programmer's driver is reached through. No SpeedLink driver is installed here: a device path
// does not open, and a control request on a handle finds no driver behind it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CyveZo.Ratatosk.Windows
{
    public static partial class UnsafeNativeMethods
    {
        private const int ERROR_FILE_NOT_FOUND = 2;

        public static SafeFileHandle CreateFile(string fileName, FileAccess desiredAccess, FileShare shareMode, int securityAttributes, FileMode creationDisposition, int flagsAndAttributes, IntPtr templateFile)
        {
            Marshal.SetLastPInvokeError(ERROR_FILE_NOT_FOUND);
            return new SafeFileHandle(INVALID_HANDLE_VALUE, false);
        }

        public static bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped)
        {
            bytesReturned = 0;
            Marshal.SetLastPInvokeError(ERROR_INVALID_HANDLE);
            return false;
        }
    }
}
