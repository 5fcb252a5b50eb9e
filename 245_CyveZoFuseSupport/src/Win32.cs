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
        /// <summary>
        /// The legacy host's window messages (a modal shown or closed, a save done), as registered at the
        /// program's start (0 until then).
        /// </summary>
        public static uint LEGACY_MODAL_SHOWN;
        public static uint LEGACY_MODAL_CLOSED;
        public static uint LEGACY_SAVE_PERFORMED;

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
