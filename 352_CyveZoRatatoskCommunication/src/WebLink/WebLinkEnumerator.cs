using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central;
using CyveZo.XPlatform.RemoteCommunication.Central.System.RemoteLogging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;

namespace CyveZo.Ratatosk.Communication.WebLink
{
    /// <summary>
    /// Lists one WebLink device for each BLE manager registered with it: one handed in directly, or
    /// one that runs over a remote channel. The first registered manager is "WebLink:0".
    /// </summary>
    [CLSCompliant(false)]
    public class WebLinkEnumerator : CommunicationDeviceEnumerator<WebLink>
    {
        private readonly object _lock = new object();
        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly Dictionary<IRemoteChannel, IRemoteCommunicationCentral> _centrals = new Dictionary<IRemoteChannel, IRemoteCommunicationCentral>();

        public override void EnumerateDevices()
        {
            lock (_lock)
            {
                DevicePaths.Clear();
                _deviceIds.Clear();
                for (var index = 0; index < _registrations.Count; index++)
                {
                    var instance = index.ToString(CultureInfo.InvariantCulture);
                    DevicePaths.Add(instance);
                    _deviceIds.Add(new CommunicationDeviceId("WebLink", instance, instance));
                }
            }
        }

        public override CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
        {
            Registration registration;
            lock (_lock)
            {
                var index = string.IsNullOrEmpty(deviceId.InstanceName) ? 0 : int.Parse(deviceId.InstanceName, CultureInfo.InvariantCulture);
                registration = index < _registrations.Count ? _registrations[index] : null;
            }

            if (registration == null)
            {
                return null;
            }

            var loggerFactory = new NLogLoggerFactory();
            return new NodeProcessorWebLink(
                deviceId,
                registration.BleManager,
                new GNMessageTransformerProvider(loggerFactory.CreateLogger(nameof(GNMessageTransformerProvider))),
                registration.FittingAuthenticator,
                registration.AdvertisementNodeProcessorFactory,
                registration.AdStoreFactory,
                loggerFactory);
        }

        /// <summary>
        /// Starts the central end of the remote link on the channel and registers the BLE manager
        /// that runs over it.
        /// </summary>
        public async Task RegisterDataChannel(IRemoteChannel channel, IRemoteCommunicationSerializer serializer, IFittingAuthenticator fittingAuthenticator, LogLevel? peripheralLogLevel)
        {
            var loggerFactory = new NLogLoggerFactory();
            var central = new RemoteCommunicationCentralFactory().Create(channel, loggerFactory, serializer);
            await central.InitializeAsync().ConfigureAwait(false);
            await central.StartAsync().ConfigureAwait(false);
            if (peripheralLogLevel.HasValue)
            {
                await central.GetByType<IRemoteLoggingRedirector>().ConfigureRemoteLogging(peripheralLogLevel.Value).ConfigureAwait(false);
            }

            lock (_lock)
            {
                _centrals[channel] = central;
            }

            RegisterBleManager(central.GetByType<IBleManager>(), null, null, 1, fittingAuthenticator);
        }

        public void UnregisterDataChannel(IRemoteChannel channel)
        {
            IRemoteCommunicationCentral central;
            lock (_lock)
            {
                if (!_centrals.TryGetValue(channel, out central))
                {
                    return;
                }

                _centrals.Remove(channel);
            }

            UnregisterBleManager(central.GetByType<IBleManager>());
            central.Dispose();
        }

        public void RegisterBleManager(IBleManager bleManager, IAdStoreFactory adStoreFactory, IAdvertisementNodeProcessorFactory advertisementNodeProcessorFactory, int maxNumberOfConcurrentBleConnections, IFittingAuthenticator fittingAuthenticator)
        {
            lock (_lock)
            {
                _registrations.Add(new Registration(bleManager, adStoreFactory, advertisementNodeProcessorFactory, maxNumberOfConcurrentBleConnections, fittingAuthenticator));
            }

            EnumerateDevices();
        }

        public void UnregisterBleManager(IBleManager bleManager)
        {
            lock (_lock)
            {
                _registrations.RemoveAll(r => r.BleManager == bleManager);
            }

            EnumerateDevices();
        }

        private sealed class Registration
        {
            public Registration(IBleManager bleManager, IAdStoreFactory adStoreFactory, IAdvertisementNodeProcessorFactory advertisementNodeProcessorFactory, int maxNumberOfConcurrentBleConnections, IFittingAuthenticator fittingAuthenticator)
            {
                BleManager = bleManager;
                AdStoreFactory = adStoreFactory;
                AdvertisementNodeProcessorFactory = advertisementNodeProcessorFactory;
                MaxNumberOfConcurrentBleConnections = maxNumberOfConcurrentBleConnections;
                FittingAuthenticator = fittingAuthenticator;
            }

            public IBleManager BleManager { get; }

            public IAdStoreFactory AdStoreFactory { get; }

            public IAdvertisementNodeProcessorFactory AdvertisementNodeProcessorFactory { get; }

            public int MaxNumberOfConcurrentBleConnections { get; }

            public IFittingAuthenticator FittingAuthenticator { get; }
        }
    }
}
