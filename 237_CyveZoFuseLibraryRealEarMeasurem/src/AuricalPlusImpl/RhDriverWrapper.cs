/*
 * Wraps the session and diagnostic exports of the same acrh200.dll library that RemDriverWrapper
 * uses: login, logout, the last error code, its text, and the system identification strings. Each
 * method forwards to a P/Invoke declaration and turns any exception into false, or into 0 for the
 * error code.
 */
using CyveZo.Fuse.Common;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    internal class RhDriverWrapper : IRhDriverWrapper
    {
        /// <summary>
        /// No EntryPoint is given, so each declaration binds to the native export that has the same
        /// name as the method.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("acrh200.dll")]
            internal static extern int RHLogin();

            [DllImport("acrh200.dll")]
            internal static extern int RHLogout();

            /// <summary>
            /// The native error code is a single byte and can be passed back to RHGetErrorString as
            /// it is.
            /// </summary>
            [DllImport("acrh200.dll")]
            internal static extern byte RHGetLastError();

            /// <summary>
            /// The StringBuilder is marshaled as an ANSI string buffer, so the caller must give it
            /// a capacity of at least bufferSize.
            /// </summary>
            [DllImport("acrh200.dll")]
            internal static extern int RHGetErrorString(byte lastError, [MarshalAs(UnmanagedType.LPStr)] StringBuilder errorString, int bufferSize);

            [DllImport("acrh200.dll")]
            internal static extern int RHGetSystemID(
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder name,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder monitorVersion,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder programVersion,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder dspVersion,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder serialNumber);
        }

        #region IRhDriverWrapper Members

        public bool Login()
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RHLogin());

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        public bool Logout()
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RHLogout());

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A return of 0 also stands for an exception during the call, so a real code of 0 cannot
        /// be told apart from a failed call.
        /// </summary>
        public byte GetLastErrorCode()
        {
            try
            {
                return NativeMethods.RHGetLastError();
            }
            catch
            {
                return 0;
            }
        }

        public bool GetErrorString(byte lastError, StringBuilder errorString, int bufferSize)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RHGetErrorString(lastError, errorString, bufferSize));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// All five StringBuilders are output buffers filled by the native call, so each needs
        /// enough capacity before the call.
        /// </summary>
        public bool GetSystemId(StringBuilder name, StringBuilder monitorVersion, StringBuilder programVersion, StringBuilder dspVersion, StringBuilder serialNumber)
        {
            try
            {
                var result = new IntegerBool(NativeMethods.RHGetSystemID(name, monitorVersion, programVersion, dspVersion, serialNumber));

                return result.Value;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
