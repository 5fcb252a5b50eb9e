/*
 * Owns a WinUSB interface handle and frees it with WinUsb_Free when the SafeHandle is released.
 * Both zero and -1 count as invalid, and ReleaseHandle reports success without any call in that
 * case. It turns any exception into false and zeroes the handle so it cannot be freed twice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using static CyveZo.Nibelung.Device.USB.NativeMethods;

namespace CyveZo.Nibelung.Device.USB
{
    [ExcludeFromCodeCoverage]
    internal sealed class SafeWinUsbHandle : SafeHandle
    {
        public SafeWinUsbHandle() : base(IntPtr.Zero, true)
        {
        }

        public SafeWinUsbHandle(IntPtr handle) : base(handle, true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero || handle.ToInt64() == -1;

        protected override bool ReleaseHandle()
        {
            var ret = true;

            if (!IsInvalid)
            {
                try
                {
                    ret = WinUsb_Free(handle);
                }
                catch (Exception)
                {
                    ret = false;
                }

                handle = IntPtr.Zero;
            }

            return ret;
        }
    }
}
