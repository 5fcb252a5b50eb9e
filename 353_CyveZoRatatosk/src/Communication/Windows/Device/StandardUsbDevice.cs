using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// For accessing a REAL USB device on Windows platform.
    /// Do not be mistaken name it as the InfinityUSB devices because its Feature report or USB report are treated as Raw.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class StandardUsbDevice : BufferedDevice<WinUsbDevice>
    {
        /// <summary>
        /// Reads are fetched in whole 64-byte chunks, and writes are zero-padded to a multiple of
        /// 64.
        /// </summary>
        private const int UsbReadChunkSize = 64;
        private const int UsbWriteChunkSize = 64;

        /// <summary>
        /// The WinUsbDevice is created here and owned by this instance; disposing this disposes it.
        /// </summary>
        public StandardUsbDevice(string devicePathName, TimeSpan readPipeTimeout, TimeSpan writePipeTimeout) 
            : base(new WinUsbDevice(devicePathName, readPipeTimeout, writePipeTimeout), UsbReadChunkSize, UsbWriteChunkSize)
        {
        }
    }
}
