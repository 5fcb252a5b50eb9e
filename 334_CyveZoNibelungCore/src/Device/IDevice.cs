using System;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.Core.Device
{
    /// <summary>
    /// A device the stack reads from and writes to (the dongle's USB or HID interface).
    /// </summary>
    public interface IDevice : IDisposable
    {
        string DevicePath { get; }

        bool IsInitialized { get; }

        bool WasRebooted { get; set; }

        bool IsAttached { get; }

        IDevice Initialize();

        void Close();

        void FlushIncoming();

        byte[] Read(int bytesToRead);

        Task<AsyncReadResult> ReadAsync(int bytesToRead);

        void ResetReadBuffer();

        void Write(params byte[] data);

        Task WriteAsync(params byte[] data);

        TimeSpan SetReadTimeout(TimeSpan timeout);

        TimeSpan SetWriteTimeout(TimeSpan timeout);

        void Attach(string owner);

        void Detach(string owner);
    }
}
