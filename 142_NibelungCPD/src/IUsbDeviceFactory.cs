/*
 * Builds a device object from its device path and enumeration index.
 */
using System;
using CyveZo.Nibelung.Core.Device;

namespace Nibelung.CPD
{
    public interface IUsbDeviceFactory
    {
        IDevice CreateUsbDevice(String devicePath, int index);
    }
}
