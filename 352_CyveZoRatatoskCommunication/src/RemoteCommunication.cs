/*
 * Registers remote channels and BLE managers with the WebLinkEnumerator obtained from
 * CommunicationReflector.Instance, and records each one in a local list so it can be unregistered
 * later, either singly or all at once on disposal. Only channels whose ChannelType is "WebLink"
 * are accepted. An item is added to its list only after the enumerator call returns, and it is
 * removed in a finally block, so it leaves the list even when the enumerator's unregister throws.
 * One lock guards both lists, and Dispose unregisters everything before marking the instance
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.Ratatosk.Communication.WebLink;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK;

namespace CyveZo.Ratatosk.Communication
{
    public class RemoteCommunication : IDisposable
    {
        /// <summary>
        /// Guards both lists. It is also held around the enumerator calls in the unregister methods
        /// and RegisterBleManager, but not around RegisterDataChannel, because an await cannot sit
        /// inside a lock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// List.Add does not check for duplicates, so a channel registered twice appears twice, and
        /// each unregister removes one instance.
        /// </summary>
        private readonly List<IRemoteChannel> _registeredChannels = new List<IRemoteChannel>();
        private readonly List<IBleManager> _registeredBleManagers = new List<IBleManager>();
        /// <summary>
        /// Dispose sets this only after its unregister loops, so the disposed checks in the
        /// unregister methods still pass while Dispose calls them.
        /// </summary>
        private bool _disposed;

        [SuppressMessage("ReSharper", "CatchAllClause")]
        public System.Threading.Tasks.Task RegisterRemoteChannel(IRemoteChannel channel, IFittingAuthenticator fittingAuthenticator)
        {
            // Uses the RemoteCommunicationJalvivikSerializer and leaves the peripheral log level
            // unset (null).
            return RegisterRemoteChannel(channel, new RemoteCommunicationJalvivikSerializer(), fittingAuthenticator, default(LogLevel?));
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        public System.Threading.Tasks.Task RegisterRemoteChannel(IRemoteChannel channel, IFittingAuthenticator fittingAuthenticator, LogLevel peripheralLogLevel)
        {
            return RegisterRemoteChannel(channel, new RemoteCommunicationJalvivikSerializer(), fittingAuthenticator, peripheralLogLevel);
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        [CLSCompliant(false)]
        public System.Threading.Tasks.Task RegisterRemoteChannel(IRemoteChannel channel, IRemoteCommunicationSerializer serializer, IFittingAuthenticator fittingAuthenticator)
        {
            // Passes a null log level, the same as the first overload, but with the caller's
            // serializer.
            return RegisterRemoteChannel(channel, serializer, fittingAuthenticator, default(LogLevel?));
        }

        /// <summary>
        /// The other three overloads delegate here. All argument checks run before the enumerator
        /// lookup, so invalid input fails without touching the enumerator.
        /// </summary>
        [SuppressMessage("ReSharper", "CatchAllClause")]
        [CLSCompliant(false)]
        public async System.Threading.Tasks.Task RegisterRemoteChannel(IRemoteChannel channel, IRemoteCommunicationSerializer serializer, IFittingAuthenticator fittingAuthenticator, LogLevel? peripheralLogLevel)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            if (channel.ChannelType != "WebLink")
            {
                throw new ArgumentOutOfRangeException(nameof(channel), channel.ChannelType, "Only accepting Channels of ChannelType WebLink");
            }

            var enumerator = CommunicationReflector.Instance.GetEnumerator<WebLink.WebLinkEnumerator>();

            if (enumerator == null)
            {
                throw new CommunicationException("CommunicationReflector unable to locate an instance of WebLinkEnumerator");
            }

            // If this throws, the channel is never added to the list, so Dispose will not try to
            // unregister it.
            await enumerator.RegisterDataChannel(channel, serializer, fittingAuthenticator, peripheralLogLevel).ConfigureAwait(false);

            lock (_lock)
            {
                _registeredChannels.Add(channel);
            }
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        public void UnregisterRemoteChannel(IRemoteChannel channel)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (channel.ChannelType != "WebLink")
            {
                throw new ArgumentOutOfRangeException(nameof(channel), channel.ChannelType, "Only accepting Channels of ChannelType WebLink");
            }

            lock (_lock)
            {
                try
                {
                    CommunicationReflector.Instance.GetEnumerator<WebLink.WebLinkEnumerator>().UnregisterDataChannel(channel);
                }
                finally
                {
                    // Runs even when the enumerator throws, so the channel stops being tracked,
                    // but the exception still reaches the caller.
                    _registeredChannels.Remove(channel);
                }
            }
        }

        [CLSCompliant(false)]
        public void RegisterBleManager(IBleManager bleManager, IAdStoreFactory adStoreFactory, int maxNumberOfConcurrentBleConnections, IAdvertisementNodeProcessorFactory advertisementNodeProcessorFactory, IFittingAuthenticator fittingAuthenticator)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (bleManager == null)
            {
                throw new ArgumentNullException(nameof(bleManager));
            }

            // At least one connection is required: for example, 0 or -3 throw, and 1 is accepted.
            if (maxNumberOfConcurrentBleConnections < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxNumberOfConcurrentBleConnections));
            }

            lock (_lock)
            {
                // The manager is added only if this call returns, because an exception here skips
                // the Add.
                CommunicationReflector.Instance.GetEnumerator<WebLink.WebLinkEnumerator>().RegisterBleManager(bleManager, adStoreFactory, advertisementNodeProcessorFactory, maxNumberOfConcurrentBleConnections, fittingAuthenticator);
                _registeredBleManagers.Add(bleManager);
            }
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        [CLSCompliant(false)]
        public void UnregisterBleManager(IBleManager bleManager)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (bleManager == null)
            {
                throw new ArgumentNullException(nameof(bleManager));
            }

            lock (_lock)
            {
                try
                {
                    CommunicationReflector.Instance.GetEnumerator<WebLink.WebLinkEnumerator>().UnregisterBleManager(bleManager);
                }
                finally
                {
                    _registeredBleManagers.Remove(bleManager);
                }
            }
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization is harmless here because the class declares no finalizer.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, and calling with disposing false does nothing
            // either.
            if (disposing && !_disposed)
            {
                // Monitor locks are reentrant on the same thread, so the nested locks taken inside
                // the unregister methods do not deadlock.
                lock (_lock)
                {
                    // The loop iterates over a copy because UnregisterRemoteChannel removes from
                    // _registeredChannels. Enumerating the live list would throw once it is
                    // modified.
                    foreach (var registeredChannel in _registeredChannels.ToList())
                    {
                        // If one unregister throws, the loop stops and _disposed stays false. The
                        // remaining items stay tracked, and a later Dispose call retries them.
                        UnregisterRemoteChannel(registeredChannel);
                    }

                    foreach (var registeredBleManager in _registeredBleManagers.ToList())
                    {
                        UnregisterBleManager(registeredBleManager);
                    }
                }

                _disposed = true;
            }
        }

    }
}
