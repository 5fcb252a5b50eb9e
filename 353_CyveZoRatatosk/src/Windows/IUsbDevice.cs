using System;

namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    /// A USB device reached through one bulk in and one bulk out pipe, as the update handler drives it.
    /// </summary>
    [CLSCompliant(false)]
    public interface IUsbDevice : IDisposable
    {
        /// <summary>
        /// Returns the path of the given instance of the device interface, or null when there is none.
        /// </summary>
        string FindUsb(int instance, Guid deviceGuid);

        void InitializeDevice(int readTimeout, int writeTimeout);

        void SendViaBulkTransfer(byte[] buffer);

        UsbReadResult ReadViaBulkTransfer(int length);
    }

    /// <summary>
    /// The bytes one bulk read returned.
    /// </summary>
    public class UsbReadResult
    {
        public UsbReadResult(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public int Length => Data?.Length ?? 0;
    }
}
