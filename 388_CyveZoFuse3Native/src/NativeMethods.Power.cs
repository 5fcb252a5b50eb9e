using System;
using System.Runtime.InteropServices;
using CyveZo.Fuse3.Native.Common;

namespace CyveZo.Fuse3.Native
{
    /// <summary>
    /// Win32 calls registering and unregistering suspend/resume notifications (powrprof).
    /// </summary>
    public static partial class NativeMethods
    {
        [DllImport("powrprof.dll")]
        public static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        public static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);
    }
}
