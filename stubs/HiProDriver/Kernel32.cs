// Stand-in for the kernel32 device calls (CreateFile, DeviceIoControl) that the SpeedLink
// programmer's driver is reached through. No SpeedLink driver is installed here: a device path
// opens only where the SpeedLink programmer stand-in (stubs/SpeedLinkProgrammer) simulates a
// programmer, and a control request on its handle goes to that programmer.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CyveZo.Ratatosk.Windows
{
    public static partial class UnsafeNativeMethods
    {
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_GEN_FAILURE = 31;

        public static SafeFileHandle CreateFile(string fileName, FileAccess desiredAccess, FileShare shareMode, int securityAttributes, FileMode creationDisposition, int flagsAndAttributes, IntPtr templateFile)
        {
            var programmer = SpeedLinkProgrammer.Find(fileName);
            if (programmer == null)
            {
                Marshal.SetLastPInvokeError(ERROR_FILE_NOT_FOUND);
                return new SafeFileHandle(INVALID_HANDLE_VALUE, false);
            }

            // The handle is a real one, so a FileStream can be made on it, and names the programmer.
            var handle = File.OpenHandle(Path.GetTempFileName(), FileMode.Open, desiredAccess, FileShare.ReadWrite, FileOptions.DeleteOnClose);
            programmer.Attach(handle.DangerousGetHandle());
            return handle;
        }

        public static bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped)
        {
            if (SpeedLinkProgrammer.TryDeviceIoControl(device, ioControlCode, inBuffer, inBufferSize, outBuffer, outBufferSize, out bytesReturned, out var result))
            {
                if (!result)
                {
                    Marshal.SetLastPInvokeError(ERROR_GEN_FAILURE);
                }

                return result;
            }

            Marshal.SetLastPInvokeError(ERROR_INVALID_HANDLE);
            return false;
        }
    }
}
