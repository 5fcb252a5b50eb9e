using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using System;

namespace CyveZo.Nibelung.GATT.Domain
{
    /// <summary>
    /// Base class for BleGattEntity. Provides base properties for any Gatt entity, 
    /// e.g. Uuid, handle and the name resolved from the Uuid.
    /// </summary>
    public abstract class GattEntityBase : IDisposable
    {
        /// <summary>
        /// Gets the Uuid of the Gatt service
        /// </summary>
        /// <value>The Uuid.</value>
        public Uuid Uuid { get; }

        /// <summary>
        /// Cached name of the service if resolveable from the assigned numbers as registred by Bluetooth SIG
        /// </summary>
        private string _mappedName;

        private readonly IGattProtocol _gattProtocol;
        
        /// <summary>
        /// Gets the handle, if not known/relevant null.
        /// </summary>
        public AttributeHandle Handle { get; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        protected IGattProtocol Protocol
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => _gattProtocol;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GattEntityBase" /> class.
        /// </summary>
        /// <param name="protocol">The gatt protocol.</param>
        /// <param name="handle">The handle of the service.</param>
        /// <param name="uuid">The uuid of the service.</param>
        /// <exception cref="System.ArgumentNullException">
        /// protocol
        /// or
        /// uuid
        /// </exception>
        protected GattEntityBase(IGattProtocol protocol, AttributeHandle handle, Uuid uuid)
        {
            _gattProtocol = protocol ?? throw new ArgumentNullException(nameof(protocol));
            Handle = handle;
            // Uuid is never null after construction; Handle is taken as given without validation.
            Uuid = uuid ?? throw new ArgumentNullException(nameof(uuid));
        }

        /// <summary>
        /// Tries to get the known name of the servie if resolveable from the assigned numbers as registred by the Bluetooth SIG
        /// </summary>
        public virtual string TryGetKnownName()
        {
            // Caches the lookup result. When GetNameFromUuid returns null, nothing is cached and
            // the lookup runs again on every call.
            return _mappedName ?? (_mappedName = GattConsts.GetNameFromUuid(Uuid));
        }

        /// <summary>
        /// Ensures this instance has not already been disposed
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">Instance has been disposed</exception>
        protected void EnsureNotDisposed()
        {
            // Members that reach the device call this first, so use after Dispose fails before any
            // request is sent.
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Instance has been disposed");
            }
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        /// <param name="disposing"><c>True</c> if disposing, <c>False</c> otherwise</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only marks the instance; the protocol passed in is not disposed here. After this,
            // every EnsureNotDisposed call throws.
            IsDisposed = true;
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
