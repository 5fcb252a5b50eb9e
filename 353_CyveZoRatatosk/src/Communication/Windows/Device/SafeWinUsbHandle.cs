/*
 * Owns a native WinUSB interface handle and frees it through WinUsb_Free when the SafeHandle is
 * released; both zero and -1 count as invalid, and the parameterless constructor starts invalid at
 * zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    [ExcludeFromCodeCoverage]
    internal sealed class SafeWinUsbHandle : SafeHandle
    {
        public override bool IsInvalid
        {
            get { return handle == System.IntPtr.Zero || handle.ToInt64() == -1L; }
        }

        public SafeWinUsbHandle()
            : base(System.IntPtr.Zero, ownsHandle: true)
        {
        }

        public SafeWinUsbHandle(nint handle)
            : base(handle, ownsHandle: true)
        {
        }

        protected override bool ReleaseHandle()
        {
            var success = true;
            if (!IsInvalid)
            {
                try
                {
                    success = NativeMethods.WinUsb_Free(handle);
                }
                catch (System.Exception)
                {
                    success = false;
                }
                // Clearing the handle after the free attempt, even a failed one, makes a repeated
                // release see an invalid handle and return true.
                handle = System.IntPtr.Zero;
            }
            return success;
        }
    }
}
