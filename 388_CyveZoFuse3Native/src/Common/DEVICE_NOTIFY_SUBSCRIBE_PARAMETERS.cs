using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse3.Native.Common
{
    /// <summary>
    /// Called by the system for a suspend/resume notification: context, notification type, setting.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

    [StructLayout(LayoutKind.Sequential)]
    public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }
}
