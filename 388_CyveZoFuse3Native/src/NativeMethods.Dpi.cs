using System;
using System.Runtime.InteropServices;
using CyveZo.Fuse3.Native.Common;

namespace CyveZo.Fuse3.Native
{
    /// <summary>
    /// Win32 calls reading a screen's DPI (user32, shcore).
    /// </summary>
    public static partial class NativeMethods
    {
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        [DllImport("shcore.dll")]
        private static extern int GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        /// <summary>
        /// Reads the DPI of the monitor nearest to the given point; returns the HRESULT of the call.
        /// </summary>
        public static int GetDpi(int x, int y, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            IntPtr monitor = MonitorFromPoint(new POINT(x, y), MONITOR_DEFAULTTONEAREST);
            return GetDpiForMonitor(monitor, dpiType, out dpiX, out dpiY);
        }
    }
}
