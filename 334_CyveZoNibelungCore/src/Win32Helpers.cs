/*
 * Wraps Windows kernel32 calls. WaitForMultipleObjects is exposed directly, and Win32 error codes
 * are turned into readable messages through FormatMessage. The GetLastWin32ErrorMessage overloads
 * take the code either from the last P/Invoke error or from the caller, and append it in hex to
 * the text that GetMessage produces.
 */
namespace CyveZo.Nibelung.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    [ExcludeFromCodeCoverage]
    internal static class Win32Helpers
    {
        /// <summary>
        /// Named Win32 error codes for comparing against the results of native calls.
        /// </summary>
        public static class Win32ErrorCodes
        {
            public const int ERROR_SUCCESS = 0;
            public const int FILE_NOT_FOUND = 2;
            public const int ERROR_BAD_COMMAND = 22;
            public const int ERROR_GEN_FAILURE = 31;
            public const int ERROR_SEM_TIMEOUT = 121;
            public const int ERROR_OPERATION_ABORTED = 995;
            public const int ERROR_IO_INCOMPLETE = 996;
            public const int ERROR_IO_PENDING = 997;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a wait failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WaitForMultipleObjects", CharSet = CharSet.Auto, SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int WaitForMultipleObjects(int nCount, IntPtr[] pHandles, bool bWaitAll, uint dwMilliseconds);

        #region GetLastErrorMessage

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetLastWin32ErrorMessage()
        {
            // Must run straight after the failing native call, before any other call that sets the
            // last error.
            var code = Marshal.GetLastWin32Error();
            return string.Format("{0} ({1:x})", GetMessage(code), code);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetLastWin32ErrorMessage(int errorCode)
        {
            return string.Format("{0} (0x{1:x})", GetMessage(errorCode), errorCode);
        }

        public static string GetMessage(int errorCode)
        {
            // A 512-character buffer whose capacity is passed to FormatMessage as the size limit.
            var msg = new StringBuilder(512);

            // FROM_SYSTEM | ARGUMENT_ARRAY | IGNORE_INSERTS
            if (NativeMethods.FormatMessage(0x3200, IntPtr.Zero, errorCode, 0, msg, msg.Capacity, IntPtr.Zero) == 0)
            {
                // FormatMessage returns 0 when it fails, so the code is reported in hex instead of
                // system text.
                return string.Format(CultureInfo.CurrentCulture, "Unknown Win32 error code {0:x}", errorCode);
            }

            return msg.ToString();
        }

        [ExcludeFromCodeCoverage]
        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Unicode, BestFitMapping = true)]
            public static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, [Out] StringBuilder lpBuffer, int nSize, IntPtr arguments);
        }

        #endregion
    }
}
