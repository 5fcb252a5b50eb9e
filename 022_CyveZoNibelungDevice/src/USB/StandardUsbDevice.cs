/*
 * Builds a buffered device over a WinUsbDevice opened on the given path with the given pipe
 * timeouts, and passes fixed 64-byte read and write chunk sizes to BufferedDevice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device.USB
{
    [ExcludeFromCodeCoverage]
    public class StandardUsbDevice : BufferedDevice<WinUsbDevice>
    {
        private const int UsbReadChunkSize = 64;
        private const int UsbWriteChunkSize = 64;

        #region Constructors

        public StandardUsbDevice(string devicePathName, TimeSpan readPipeTimeout, TimeSpan writePipeTimeout)
            : base(new WinUsbDevice(devicePathName, readPipeTimeout, writePipeTimeout), UsbReadChunkSize,
                UsbWriteChunkSize)
        {
        }

        #endregion
    }
}
