/*
 * Wraps another IDevice and forwards every member of the interface to it unchanged, so a subclass
 * can override only the calls it needs to change, as BufferedDevice does for reads and writes. The
 * wrapped device is fixed at construction and cannot be null. The proxy owns it: disposing the
 * proxy disposes the wrapped device, and closing, attaching and reading all reach that same
 * instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.Core.Device
{
    public class DeviceProxy<T> : IDevice where T : class, IDevice
    {
        #region Fields

        private readonly T _baseDevice;

        #endregion

        #region Constructor

        public DeviceProxy(T baseDevice)
        {
            // Null is rejected here so every forwarding member can use the wrapped device without
            // its own null check.
            _baseDevice = baseDevice ?? throw new ArgumentNullException(nameof(baseDevice));
        }

        #endregion

        #region Properties

        protected T BaseDevice => _baseDevice;

        #endregion

        #region IDevice Implementation

        public virtual string DevicePath => _baseDevice.DevicePath;

        public virtual bool IsInitialized => _baseDevice.IsInitialized;

        public virtual bool WasRebooted
        {
            get => _baseDevice.WasRebooted;
            set => _baseDevice.WasRebooted = value;
        }

        public virtual bool IsAttached => _baseDevice.IsAttached;

        /// <summary>
        /// Initializes the wrapped device but returns the proxy itself, so a caller that chains on
        /// the result keeps going through any overrides instead of bypassing them.
        /// </summary>
        public virtual IDevice Initialize()
        {
            _baseDevice.Initialize();
            return this;
        }

        public virtual void Close()
        {
            _baseDevice.Close();
        }

        public virtual void FlushIncoming()
        {
            _baseDevice.FlushIncoming();
        }

        public virtual byte[] Read(int bytesToRead)
        {
            return _baseDevice.Read(bytesToRead);
        }

        public virtual async Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            return await _baseDevice.ReadAsync(bytesToRead).ConfigureAwait(false);
        }

        public virtual void ResetReadBuffer()
        {
            _baseDevice.ResetReadBuffer();
        }

        public virtual void Write(params byte[] data)
        {
            _baseDevice.Write(data);
        }

        public virtual async Task WriteAsync(params byte[] data)
        {
            await _baseDevice.WriteAsync(data).ConfigureAwait(false);
        }

        public virtual TimeSpan SetReadTimeout(TimeSpan timeout)
        {
            return _baseDevice.SetReadTimeout(timeout);
        }

        public virtual TimeSpan SetWriteTimeout(TimeSpan timeout)
        {
            return _baseDevice.SetWriteTimeout(timeout);
        }

        /// <summary>
        /// Attach and Detach are not virtual, so subclasses cannot intercept them.
        /// </summary>
        public void Attach(string owner)
        {
            _baseDevice.Attach(owner);
        }

        public void Detach(string owner)
        {
            _baseDevice.Detach(owner);
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"DeviceProxy of: {_baseDevice}";
        }

        #region IDisposable

        /// <summary>
        /// Disposes the wrapped device only when disposing is true; the public Dispose always
        /// passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _baseDevice.Dispose();
            }
        }

        public void Dispose() => Dispose(true);

        #endregion
    }
}
