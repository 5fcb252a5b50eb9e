/*
 * Wraps an IHidDevice so that every command write and response read is 65 bytes, and adds static
 * helpers that wait for pending device installs and then locate or open HID paths through
 * HidDevice. TryOpenHidController initializes the device and passes ownership to the controller,
 * so Dispose also closes it. A controller built with disposeDevice false leaves the device to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Nibelung.Device.HID
{
    [ExcludeFromCodeCoverage]
    public class HidController : IHidController, IDisposable
    {
        private readonly bool _disposeDevice;

        private const int BufferSize = 64;
        /// <summary>
        /// Every write is padded to this 65-byte length, and every read requests it.
        /// </summary>
        private const int ActualBufferSize = BufferSize + 1;

        public IHidDevice Device { get; private set; }

        public HidController(IHidDevice device, bool disposeDevice)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            _disposeDevice = disposeDevice;
        }

        public static HidController TryOpenHidController(string devicePath)
        {
            if (devicePath == null)
            {
                throw new ArgumentNullException(nameof(devicePath));
            }

            var device = new HidDevice(devicePath);
            device.Initialize();
            return new HidController(device, true);
        }

        public static HidController TryOpenFirstHidController()
        {
            HidDevice.WaitNoPendingInstallEvents();
            var hid = HidDevice.FindHids().FirstOrDefault();
            // Returns null when no matching HID is present, so callers must check the result
            // before use.
            return hid == null ? null : TryOpenHidController(hid);
        }

        public static IEnumerable<IHidDevice> EnumerateHidDevices()
        {
            HidDevice.WaitNoPendingInstallEvents();
            var hids = HidDevice.FindHids();
            // These devices are not initialized, so Read or Write on them throws
            // HidDeviceException until Initialize is called.
            return hids == null ? Enumerable.Empty<IHidDevice>() : hids.Select(hid => new HidDevice(hid));
        }

        public void SendHidCommand(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            data = PrepareDataForWrite(data);
            Device.Write(data);
        }

        public byte[] ReadHidResponse()
        {
            return Device.Read(ActualBufferSize);
        }

        private static byte[] PrepareDataForWrite(byte[] data)
        {
            // Example: 3 bytes are copied into a new zeroed 65-byte array, leaving bytes 3 to 64
            // zero; exactly 65 bytes come back as the same array; 66 or more bytes throw.
            if (data.Length > ActualBufferSize)
            {
                throw new ArgumentException(@"Cannot write more than 64 bytes", nameof(data));
            }
            // Make sure the buffer is correct length
            if (data.Length != ActualBufferSize)
            {
                var newData = new byte[ActualBufferSize];
                Buffer.BlockCopy(data, 0, newData, 0, data.Length);
                data = newData;
            }

            return data;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Device is set to null after disposal, so a second Dispose does nothing.
            if (disposing && _disposeDevice)
            {
                if (Device != null)
                {
                    Device.Dispose();
                    Device = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
