/*
 * Provides the shared ownership bookkeeping for devices: a device is attached to at most one named
 * owner at a time, and only that owner can detach it. Reading, writing, timeouts, initialization
 * and closing are left abstract for subclasses. Dispose calls the subclass's Dispose(bool) and
 * then suppresses finalization.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device
{
    /// <summary>
    ///     Base class for devices.
    /// </summary>
    public abstract class BaseDevice : IDevice
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cached once from the runtime type, so log lines name the concrete subclass rather than
        /// BaseDevice.
        /// </summary>
        private readonly string _typeName;
        private string _owner;

        protected BaseDevice()
        {
            _typeName = GetType().Name;
        }

        public virtual bool IsInitialized { get; protected set; }
        /// <summary>
        /// A device counts as attached exactly when an owner name is stored, and Detach clears it
        /// back to null.
        /// </summary>
        public bool IsAttached { [DebuggerStepThrough] get => _owner != null; }
        public abstract string DevicePath { get; }
        public bool WasRebooted { get; set; }

        /// <summary>
        /// Throws if any owner already holds the device, so a second Attach must come after Detach.
        /// A null owner throws ArgumentNullException and leaves the device unattached.
        /// </summary>
        public void Attach(string owner)
        {
            if (_owner != null)
            {
                throw new InvalidOperationException("Device is already attached to '" + _owner + "'");
            }

            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            Logger.Debug("{0}: Attached to '{1}'", _typeName, owner);
        }

        public void Detach(string owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (_owner == null)
            {
                throw new InvalidOperationException("Device is not attached");
            }

            // This is an ordinal, case-sensitive comparison, so a different owner name throws and
            // the current owner stays attached.
            if (owner.Equals(_owner))
            {
                _owner = null;
                Logger.Debug("{0}: Detached from '{1}'", _typeName, owner);
            }
            else
            {
                throw new InvalidOperationException("Trying to detach from '" + owner +
                                                    "' but device is actually attached to '" + _owner + "'");
            }
        }

        public abstract IDevice Initialize();
        public abstract void Close();
        public abstract void FlushIncoming();
        public abstract byte[] Read(int bytesToRead);
        public abstract void ResetReadBuffer();
        public abstract Task<AsyncReadResult> ReadAsync(int bytesToRead);
        public abstract void Write(params byte[] data);
        public abstract Task WriteAsync(params byte[] data);
        public abstract TimeSpan SetReadTimeout(TimeSpan timeout);
        public abstract TimeSpan SetWriteTimeout(TimeSpan timeout);
        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            // Passing true tells the subclass it may release managed resources as well as native
            // ones.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
