/*
 * Talks to a HID device by path through Win32 file handles. Initialize opens separate write and
 * read handles, Write and Read move raw byte buffers over them synchronously, and Close or Dispose
 * releases both. Native failures become HidDeviceException carrying the system message for the
 * Win32 error. Static helpers list matching HID device paths and wait for the system to finish
 * pending device installs before enumeration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Device.USB;

namespace CyveZo.Nibelung.Device.HID
{
    [ExcludeFromCodeCoverage]
    public class HidDevice : IHidDevice, IDisposable
    {
        private readonly string _devicePath;

        private const string BootLoaderPid = "0005";
        private const string BootLoaderVid = "16F0";
        private const string HidSignature = @"\HID#";

        private SafeFileHandle _readHandle;
        private SafeFileHandle _writeHandle;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public HidDevice(string devicePath)
        {
            _devicePath = devicePath ?? throw new ArgumentNullException(nameof(devicePath));
        }

        public void Initialize()
        {
            InitializeDevice();
        }

        /// <summary>
        /// Safe to call more than once or before Initialize, because each handle is checked and set
        /// to null after release.
        /// </summary>
        public void Close()
        {
            if (_writeHandle != null)
            {
                _writeHandle.Close();
                _writeHandle.Dispose();
                _writeHandle = null;
            }

            if (_readHandle != null)
            {
                _readHandle.Close();
                _readHandle.Dispose();
                _readHandle = null;
            }
        }

        public unsafe void Write(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // A null write handle means Initialize was never called or Close has already run.
            if (_writeHandle != null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("#HCICOM# #SEND# HID Send Command:\r\n{0}", data.DebugBufferToString());
                }
                int bytesWritten;
                // A null overlapped pointer makes this a blocking write of the whole array.
                var success = NativeMethods.WriteFile(_writeHandle, data, data.Length, out bytesWritten, null);
                if (!success)
                {
                    ThrowWin32Error();
                }
                return;
            }

            throw new HidDeviceException(@"Cannot write to HID device (not initialized?)");
        }

        public unsafe byte[] Read(int bytesToRead)
        {
            if (_readHandle != null)
            {
                // The returned array always has bytesToRead elements, and the call blocks until
                // the device delivers data.
                var data = new byte[bytesToRead];
                int bytesRead;
                var success = NativeMethods.ReadFile(_readHandle, data, bytesToRead, out bytesRead, null);
                if (!success)
                {
                    ThrowWin32Error();
                }
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("#HCICOM# #RECEIVE# HID Data received:\r\n   {0}", data.DebugBufferToString());
                }
                return data;
            }

            throw new HidDeviceException(@"Cannot read from HID device (not initialized?)");
        }

        public static IEnumerable<string> FindHids()
        {
            var deviceList = USB.DeviceManagement.FindDevicesFromGuidAsDevNodes(NoahLinkConsts.NoahLinkHidDeviceGuid, false).ToList();
            // Paths are upper-cased only for matching. A node is kept when its path contains the
            // HID marker and both ID strings and its StatusCode is 0, and the path is returned in
            // its original case.
            return deviceList.Select(device => new { device, devicePathUpper = device.DevicePath.ToUpperInvariant() })
                .Where(d => d.devicePathUpper.Contains(HidSignature) &&
                            d.devicePathUpper.Contains(BootLoaderPid) &&
                            d.devicePathUpper.Contains(BootLoaderVid) &&
                            d.device.StatusCode == 0).Select(d => d.device.DevicePath);
        }

        public static bool WaitNoPendingInstallEvents()
        {
            // Waits up to 30000 ms and returns true when the native call returns nonzero;
            // HidController's calls ignore the result.
            var result = NativeMethods.CMP_WaitNoPendingInstallEvents(30000);
            return result != 0;
        }

        /// <summary>
        /// Must run directly after the failing native call, before anything else can overwrite the
        /// thread's last error.
        /// </summary>
        private static void ThrowWin32Error()
        {
            ThrowWin32Error(Marshal.GetLastWin32Error());
        }

        private static void ThrowWin32Error(int errorCode)
        {
            var msg = Win32Helpers.GetMessage(errorCode);
            throw new HidDeviceException(@"Device error: {0}", msg);
        }

        private void InitializeDevice()
        {
            _writeHandle = NativeMethods.CreateFile(_devicePath, FileAccess.Write, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
            var lastWin32ErrorCode = Marshal.GetLastWin32Error();
            // A failed write open throws at once with the current last error.
            if (_writeHandle.IsInvalid)
            {
                ThrowWin32Error();
            }
            if (!_writeHandle.IsInvalid)
            {
                _readHandle = NativeMethods.CreateFile(_devicePath, FileAccess.Read, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
                // The read-open error is saved here because closing the write handle below could
                // change the last error that gets reported.
                lastWin32ErrorCode = Marshal.GetLastWin32Error();
                if (!_readHandle.IsInvalid)
                {
                    return;
                }
                // Opening is all-or-nothing: if the read handle fails, the write handle is closed
                // and the saved read error is thrown.
                _writeHandle.Close();
            }
            ThrowWin32Error(lastWin32ErrorCode);
        }

        public override string ToString()
        {
            return "DevicePath: " + _devicePath;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
