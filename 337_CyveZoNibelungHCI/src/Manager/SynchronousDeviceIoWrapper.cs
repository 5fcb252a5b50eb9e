/*
 * Passes reads and writes straight to the device on the calling thread, keeping a null read as
 * null.
 */
using System;
using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal class SynchronousDeviceIoWrapper : IDeviceIoWrapper
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] Read(IDevice device, int bytesToRead)
        {
            var data = device.Read(bytesToRead);
            if (data == null)
            {
                return null;
            }
            // A zero-length result is replaced by the shared empty array, so callers never hold
            // the device's own empty buffer.
            if (data.Length == 0)
            {
                return Array.Empty<byte>();
            }
            return data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Write(IDevice device, byte[] data)
        {
            device.Write(data);
        }
    }
}
