using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse3.Native
{
    /// <summary>
    /// The user's known folders (shell32).
    /// </summary>
    public static partial class NativeMethods
    {
        private static readonly Guid FOLDERID_Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern string SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken);

        /// <summary>
        /// The user's Downloads folder.
        /// </summary>
        public static string GetDownloadsFolder()
        {
            return SHGetKnownFolderPath(FOLDERID_Downloads, 0, IntPtr.Zero);
        }
    }
}
