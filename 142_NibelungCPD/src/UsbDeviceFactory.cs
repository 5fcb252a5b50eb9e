/*
 * Wraps a device path in a StandardUsbDevice using the internal read and write pipe timeouts.
 */
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Device.USB;

namespace Nibelung.CPD
{
    internal class UsbDeviceFactory : IUsbDeviceFactory
    {
        public IDevice CreateUsbDevice(string devicePath, int index)
        {
            return new StandardUsbDevice(devicePath, CpdInternalConsts.Device.UsbReadPipeTimeout, CpdInternalConsts.Device.UsbWritePipeTimeout);
        }
    }
}
