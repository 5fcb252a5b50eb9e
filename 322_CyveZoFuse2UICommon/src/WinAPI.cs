using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The window messages the screens exchange with the other programs on the desktop.
    /// </summary>
    public static class WinAPI
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint threadId, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
