using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.JALLERIX
{
    /// <summary>
    /// The window calls of the program: its taskbar identity, and the messages it posts to the
    /// other programs on the desktop.
    /// </summary>
    internal static class WinAPI
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SetCurrentProcessExplicitAppUserModelID(string appID);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string message);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
