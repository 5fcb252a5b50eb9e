/*
 * Opens one device path twice through the Win32 CreateFile call, once for writing and once for
 * reading, and keeps both handles for blocking, non-overlapped transfers. Write and Read hand
 * whole buffers to WriteFile and ReadFile and throw unless the full buffer moved.
 * GetBootloaderName uses the pair as a request-reply exchange of one 65-byte report each way.
 * Close releases both handles and is reached from Dispose or the finalizer.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CyveZo.Ratatosk.Windows
{
    class HidPort : IDisposable 
    {
        const int IsSuccess = 0;

        class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern SafeFileHandle CreateFile(
                string lpFileName,
                System.IO.FileAccess dwDesiredAccess,
                System.IO.FileShare dwShareMode,
                IntPtr lpSecurityAttributes,
                FileMode dwCreationDisposition,
                int dwFlagsAndAttributes,
                IntPtr hTemplateFile
                );

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern bool WriteFile(
                SafeFileHandle sfh,
                byte[] ptr,
                int nNumberOfBytesToWrite,
                out int lpNumberOfBytesWritten,
                IntPtr lpOverlapped
                );

            [DllImport("kernel32", SetLastError = true)]
            internal static extern bool ReadFile(
                SafeFileHandle sfh,
                byte[] bytes,
                int numBytesToRead,
                out int lpNumberOfBytesRead,
                IntPtr lpOverlapped
                );

            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            internal static extern int GetLastError();
        }

        /// <summary>
        /// One handle per direction; Open sets both, and Close closes them and sets them to null.
        /// </summary>
        SafeFileHandle writeHandle;
        SafeFileHandle readHandle;

        public HidPort(string devicePath)
        {
            Open(devicePath);    
        }
     
        public void Open(string devicePath)
        {
            // FileShare.ReadWrite lets the second CreateFile below open the same path while this
            // handle is held, and flags of 0 give the synchronous mode that the IntPtr.Zero
            // overlapped arguments in Write and Read rely on.
            writeHandle = NativeMethods.CreateFile(
                devicePath,
                FileAccess.Write,
                FileShare.ReadWrite,
                IntPtr.Zero,
                FileMode.Open,
                0, // No overlapped access
                IntPtr.Zero);

            if (writeHandle.IsInvalid)
                throw new ArgumentException("Can't open port");

            readHandle = NativeMethods.CreateFile(
                devicePath,
                FileAccess.Read,
                FileShare.ReadWrite,
                IntPtr.Zero,
                FileMode.Open,
                0, // No overlapped access
                IntPtr.Zero);

            // The write handle opened above is closed before throwing, so a failed Open leaves
            // neither handle open.
            if (readHandle.IsInvalid)
            {
                writeHandle.Close();
                throw new ArgumentException("Can't open port");
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }

        ~HidPort()
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Each handle has its own try block so an exception on one still lets the other close;
        /// nulling the fields makes a second call, such as Dispose then the finalizer, do nothing.
        /// </summary>
        public void Close()
        {
            try
            {
                if (readHandle != null)
                {
                    if (!readHandle.IsClosed)
                        readHandle.Close();
                    readHandle = null;
                }
            }
            catch
            {
            }
            try
            {
                if (writeHandle != null)
                {
                    if (!writeHandle.IsClosed)
                        writeHandle.Close();
                    writeHandle = null;
                }
            }
            catch
            {
            }
        }

        public void Write(byte[] data)
        {
            int ret;
            // A false return and a short byte count throw separately, so a caller that gets no
            // exception has had the whole buffer written.
            if (!NativeMethods.WriteFile(writeHandle, data, data.Length, out ret, IntPtr.Zero))
                throw new Exception("Write error");
            if (ret != data.Length)
                throw new ArgumentException("Not all data written");
        }

        public void Read(byte[] data)
        {
            int ret;
            // The call blocks until the device answers, and the buffer length sets how many bytes
            // must come back.
            if (!NativeMethods.ReadFile(readHandle, data, data.Length, out ret, IntPtr.Zero))
                throw new Exception("Read error");
            if (ret != data.Length)
                throw new ArgumentException("Not all data read");
        }

        public string GetBootloaderName()
        {
            // Index 0 stays zero as the report ID byte that Windows HID transfers put before the
            // 64-byte payload, so the command byte sits at index 1.
            byte[] wdata = new byte[64 + 1];
            wdata[1] = 0x02;
            Write(wdata);

            byte[] rdata = new byte[64 + 1];
            Read(rdata);

            // Decodes the two reply bytes at offsets 23 and 24 as ASCII, so the result is always
            // two characters.
            return System.Text.Encoding.ASCII.GetString(rdata, 23, 2);
        }
    }
}
