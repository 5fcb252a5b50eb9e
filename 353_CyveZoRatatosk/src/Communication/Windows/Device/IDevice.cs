using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// A low-level device that is opened by its path, read and written in bytes, and owned by one
    /// attached user at a time.
    /// </summary>
    internal interface IDevice : IDisposable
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
