/*
 * Reads a requested number of bytes from a given device, or writes a byte array to it.
 */
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.HCI.Manager
{
    public interface IDeviceIoWrapper
    {
        byte[] Read(IDevice device, int bytesToRead);

        void Write(IDevice device, byte[] data);
    }
}
