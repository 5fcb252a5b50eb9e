/*
 * Turns Win32 error codes into readable text by asking the system message table through
 * FormatMessage and appending the code in hexadecimal. It also groups a few numeric Win32 error
 * constants for callers to compare against.
 */
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    [ExcludeFromCodeCoverage]
    internal static class Win32Helpers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [NotNull]
        public static string GetLastWin32ErrorMessage()
        {
            // Marshal.GetLastWin32Error only reflects the failing native call if that P/Invoke
            // declared SetLastError and no other native call ran in between, so this must be
            // called right after the failure.
            var win32LastErrorCode = Marshal.GetLastWin32Error();
            return $"{GetMessage(win32LastErrorCode)} ({win32LastErrorCode:x})";            
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [NotNull]
        public static string GetLastWin32ErrorMessage(int errorCode)
        {
            // Unlike the parameterless overload, this one prefixes the hex code with 0x, so code
            // 31 is shown as its message followed by (0x1f).
            return $"{GetMessage(errorCode)} (0x{errorCode:x})";
        }

        [NotNull]
        public static string GetMessage(int errorCode) {
            const int FormatMessageFromSystem = 12800; //FORMAT_MESSAGE_ARGUMENT_ARRAY | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS;
            var sb = new StringBuilder(512);
            // Language id 0 lets the system pick the language, and the 512-character capacity is
            // passed as the buffer size; a return of 0 means no message was found or it did not
            // fit, so the fallback text with the hex code is used.
            var ret = NativeMethods.FormatMessage(FormatMessageFromSystem, IntPtr.Zero, errorCode, 0, sb, sb.Capacity, IntPtr.Zero);
            return ret == 0 ? 
                string.Format(CultureInfo.CurrentCulture, "Unknown Win32 error code {0:x}", errorCode) 
                : sb.ToString();
        }

        [ExcludeFromCodeCoverage]
        private static class NativeMethods
        {
            #region   Win32

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, BestFitMapping = true)]
            public static extern int FormatMessage(
               int dwFlags,
               IntPtr lpSource,
               int dwMessageId,
               int dwLanguageId,
               [Out] StringBuilder lpBuffer,
               int nSize,
               IntPtr arguments);

            #endregion
        }

        /// <summary>
        /// Win32 error codes, from winerror.h.
        /// Source: https://code.msdn.microsoft.com/windowsdesktop/CSUsbNotifApplication-1b1e1549/sourcecode?fileId=21699&pathId=1342234252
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
    }
}
