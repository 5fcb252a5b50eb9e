/*
 * Wraps an IDevice and forwards each member to it, giving subclasses virtual points to change
 * reading, writing and initialization, while state such as initialization and attachment stays on
 * the wrapped device. Initialize forwards to the wrapped device and hands back the proxy, so later
 * calls keep going through any overrides. The proxy owns the wrapped device: disposing the proxy
 * disposes it.
 */
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// Proxiles an underlying implementation of a device. Can be used to optimize reading and writing.
    /// </summary>
    /// <typeparam name="T"><see cref="IDevice"/></typeparam>
    internal class DeviceProxy<T> : IDevice, IDisposable
        where T : class, IDevice
    {
        #region Fields

        [NotNull]
        private readonly T _baseDevice;

        #endregion

        #region IDevice

        /// <inheritdoc />
        public virtual string DevicePath
        {
            get { return _baseDevice.DevicePath; }
        }

        /// <inheritdoc />
        public virtual bool IsInitialized
        {
            // Reads the wrapped device's flag, so a subclass checking it before a read or write
            // learns whether the wrapped device was initialized, not the proxy.
            get { return _baseDevice.IsInitialized; }
        }

        /// <inheritdoc />
        public virtual bool WasRebooted
        {
            get { return _baseDevice.WasRebooted; }
            // Writes through to the wrapped device; the proxy keeps no copy of the flag.
            set { _baseDevice.WasRebooted = value; }
        }

        /// <inheritdoc />
        public virtual bool IsAttached
        {
            get { return _baseDevice.IsAttached; }
        }

        #endregion

        #region Props

        protected T BaseDevice
        {
            get { return _baseDevice; }
        }
        #endregion

        #region Construction

        public DeviceProxy([NotNull]T baseDevice)
        {
            if (baseDevice == null)
            {
                throw new ArgumentNullException(nameof(baseDevice));
            }
            _baseDevice = baseDevice;
        }

        #endregion

        #region IDevice

        /// <inheritdoc />
        public virtual IDevice Initialize()
        {
            // The wrapped device is initialized first; if that throws, the exception propagates
            // and no proxy is returned.
            _baseDevice.Initialize();
            // ReSharper disable once InlineTemporaryVariable
            IDevice optimizedDevice = this;
            return optimizedDevice;
        }

        /// <inheritdoc />
        public virtual void Close()
        {
            _baseDevice.Close();
        }

        /// <inheritdoc />
        public virtual void FlushIncoming()
        {
            _baseDevice.FlushIncoming();
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual byte[] Read(int bytesToRead)
        {
            return _baseDevice.Read(bytesToRead);
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            return _baseDevice.ReadAsync(bytesToRead);
        }

        /// <inheritdoc />
        public virtual void ResetReadBuffer()
        {
            // Clears only the wrapped device's buffer; an override that keeps its own read buffer
            // needs to call this and then reset its own state.
            _baseDevice.ResetReadBuffer();
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual void Write(params byte[] data)
        {
            _baseDevice.Write(data);
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual Task WriteAsync(params byte[] data)
        {
            return _baseDevice.WriteAsync(data);
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual TimeSpan SetReadTimeout(TimeSpan timeout)
        {
            return _baseDevice.SetReadTimeout(timeout);
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public virtual TimeSpan SetWriteTimeout(TimeSpan timeout)
        {
            return _baseDevice.SetWriteTimeout(timeout);
        }

        /// <inheritdoc />
        public void Attach(string owner)
        {
            // Not virtual, so attach and detach always go straight to the wrapped device, whatever
            // a subclass overrides.
            _baseDevice.Attach(owner);
        }

        /// <inheritdoc />
        public void Detach(string owner)
        {
            _baseDevice.Detach(owner);
        }

        #endregion

        /// <summary>
        /// Visualize the state of this object.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return string.Format("DeviceProxy of: {0}", _baseDevice);
        }

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released; the class has no finalizer, so only the
            // public Dispose reaches the wrapped device.
            if (disposing)
            {
                _baseDevice.Dispose();
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Calling Dispose more than once forwards each call to the wrapped device's Dispose.
            Dispose(true);
        }
    }
}
