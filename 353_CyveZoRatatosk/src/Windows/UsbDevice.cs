using System;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Windows.Device;

namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    /// The update handler's USB device: a WinUSB device opened on its device path.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class UsbDevice : IUsbDevice
    {
        private readonly string _devicePath;
        private WinUsbDevice _device;

        private UsbDevice(string devicePath)
        {
            _devicePath = devicePath;
        }

        public static IUsbDevice CreateDevice(string devicePath)
        {
            return new UsbDevice(devicePath);
        }

        public string FindUsb(int instance, Guid deviceGuid)
        {
            var enumerator = new InterfaceEnumerator(deviceGuid);
            enumerator.EnumerateDevices();
            return instance >= 0 && instance < enumerator.DevicePaths.Count ? enumerator.DevicePaths[instance] : null;
        }

        public void InitializeDevice(int readTimeout, int writeTimeout)
        {
            _device?.Dispose();
            _device = new WinUsbDevice(_devicePath, TimeSpan.FromMilliseconds(readTimeout), TimeSpan.FromMilliseconds(writeTimeout));
            _device.Initialize();
        }

        public void SendViaBulkTransfer(byte[] buffer)
        {
            Device.Write(buffer);
        }

        public UsbReadResult ReadViaBulkTransfer(int length)
        {
            return new UsbReadResult(Device.Read(length));
        }

        public void Dispose()
        {
            _device?.Dispose();
            _device = null;
        }

        private WinUsbDevice Device => _device ?? throw new CommunicationException("USB device has not been initialized.");

        private sealed class InterfaceEnumerator : CommunicationDeviceWindowsEnumerator<CommunicationDevice>
        {
            private readonly Guid _deviceGuid;

            public InterfaceEnumerator(Guid deviceGuid)
            {
                _deviceGuid = deviceGuid;
            }

            protected override Guid DeviceClassId => _deviceGuid;

            protected override string[] VendorIds => null;

            public override void EnumerateDevices()
            {
                var devInfo = GetDeviceInfo();
                try
                {
                    DevicePaths = GetDevicePaths(devInfo).ToList();
                }
                finally
                {
                    UnsafeNativeMethods.SetupDiDestroyDeviceInfoList(devInfo);
                }
            }
        }
    }
}
