using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// The Windows calls the session makes to the tools it starts (bring a window forward, post
    /// it a message).
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);
    }
}
