/*
 * Base for GATT objects that depend on a connection. It holds the connection status, lets
 * subclasses guard calls with MustBeConnected, and lets a new status and factory be applied
 * through FixupConnection. Disposing drops the status reference.
 */
namespace Nibelung.CPD.GATT
{
    using System;
    using System.Diagnostics;
    using Exceptions;
    using CyveZo.Nibelung.GATT;

    internal abstract class GattEntity : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Private setter: changed only through FixupConnectionInternal and Dispose after
        /// construction.
        /// </summary>
        protected Device.IConnectionStatus ConnectionStatus { get; private set; }

        protected GattEntity(Device.IConnectionStatus connectionStatus)
        {
            this.ConnectionStatus = connectionStatus ?? throw new ArgumentNullException(nameof(connectionStatus));
        }

        [DebuggerStepThrough]
        protected void MustBeConnected()
        {
            // Throws a plain CPDException with the message "Not connected".
            if (!IsConnected)
            {
                throw new CPDException("Not connected");
            }
        }

        public bool IsConnected
        {
            [DebuggerStepThrough]
            get { return this.ConnectionStatus.IsConnected; }
        }

        /// <summary>
        /// Checks both arguments before calling the virtual step, so overrides receive non-null
        /// values when entered this way.
        /// </summary>
        internal void FixupConnection(Device.IConnectionStatus connectionStatus, IGattEntityFactory gattFactory)
        {
            if (connectionStatus == null)
            {
                throw new ArgumentNullException(nameof(connectionStatus));
            }

            if (gattFactory == null)
            {
                throw new ArgumentNullException(nameof(gattFactory));
            }

            FixupConnectionInternal(connectionStatus, gattFactory);
        }

        protected virtual void FixupConnectionInternal(Device.IConnectionStatus connectionStatus, IGattEntityFactory gattFactory)
        {
            // Checked again because subclasses can call this method directly without going through
            // FixupConnection.
            if (gattFactory == null)
            {
                throw new ArgumentNullException(nameof(gattFactory));
            }

            this.ConnectionStatus = connectionStatus ?? throw new ArgumentNullException(nameof(connectionStatus));
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set only on the disposing path, so a second Dispose call returns early.
            if (disposing)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                // Once this is null, IsConnected and MustBeConnected throw NullReferenceException,
                // so the entity must not be used after disposal.
                this.ConnectionStatus = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
