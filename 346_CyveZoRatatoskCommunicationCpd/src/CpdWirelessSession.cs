/*
 * Runs BLE discovery and connection for hearing instruments through a CPD device object, plugging
 * CPD-specific parts (scan controller, host device resolver, connection token provider, fitting
 * authenticator) into the base wireless session. Scan events from the CPD object become one
 * CpdBleDevice per actual address, cached in _devicesFound and handed with their advertisement
 * data to the advertisement processor. Connect entry points wrap raw library devices in
 * CpdBleDevice and take the identity-based path when an identity is known: retried direct connect,
 * MTU negotiation, then post-connect steps. The session disposes the CPD object only when it
 * created that object itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Nibelung.CPD;
using Nibelung.CPD.Factory;
using Nibelung.Domain;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Communication.BLE;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.Ratatosk.Communication.Cpd.FittingAuthentication;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.Ratatosk.Communication.WirelessSession;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.Logging;
using ScannedDeviceUpdateEventArgs = Nibelung.CPD.Device.ScannedDeviceUpdateEventArgs;
using NibelungBleDevice = Nibelung.CPD.Device.IBleDevice;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Cpd based <see cref="BLE.WirelessSession" /> for communicating with Hearing Aids using JALVIVIK library
    /// over bluetooth le.
    /// </summary>
    public sealed class CpdWirelessSession : BLE.WirelessSession
    {
        /// <summary>
        /// Each scan setting is a property, so the configuration is looked up again on every
        /// access; the last argument is the default given to the lookup: 60 ms window, 100 ms
        /// interval, 500 ms minimum scan time and 5000 ms maximum gap between scan schedules.
        /// </summary>
        private static int ScanWindowMs =>
            RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "ScanWindowMs", 60);
    
        private static int ScanIntervalMs =>
            RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "ScanIntervalMs", 100);
    
        private static int MinimumScanTimeMs =>
            RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "MinimumScanTimeMs", 500);
    
        private static int MaxTimeBetweenScanSchedulesMs =>
            RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "MaxTimeBetweenScanSchedulesMs", 5000);
        
        /// <summary>
        /// Makes the look-up-then-add in DeviceFoundEvent a single step, so two concurrent scan
        /// events for the same address cannot each create a CpdBleDevice; the concurrent dictionary
        /// alone does not make that pair of calls atomic.
        /// </summary>
        private readonly object _devicesFoundLock = new object();
        private readonly ConcurrentDictionary<Address, CpdBleDevice> _devicesFound = new ConcurrentDictionary<Address, CpdBleDevice>();
        /// <summary>
        /// True only when the parameterless constructor created the CPD object; Dispose reads it to
        /// leave an injected CPD object to its owner.
        /// </summary>
        private readonly bool _disposeCpdInstance;
        
        /// <summary>
        /// Prepare JALVIVIK interface.
        /// </summary>
        public ICPDevice Cpd { get; }

        /// <summary>
        /// Creates a new wireless session
        /// </summary>
        public CpdWirelessSession(ICPDevice cpd)
        {
            Cpd = cpd;
            _disposeCpdInstance = false;
        }

        /// <summary>
        /// Creates a new wireless session and uses the connected JALVIVIK Noahlink Dongle
        /// If none is available and exception will occur.
        /// </summary>
        public CpdWirelessSession()
        {
            // Ordering by Win32 device path keeps the choice stable when several devices are
            // attached; First throws InvalidOperationException when none is enumerated. The using
            // block disposes only the enumerator, not the CPD object created from it.
            using (var enumerator = new DeviceEnumerator())
            {
                enumerator.Clear();
                var dev = enumerator.EnumerateAllDevices(true)
                    .OrderBy(d => d.Win32DevicePath)
                    .First();

                Cpd = CPDevice.Create(dev, new GNCPDNibelungFactory());
                Cpd.Initialize();
                _disposeCpdInstance = true;
            }
        }

        public Task<WirelessConnectionResult> ConnectAsync(NibelungBleDevice bleDevice)
        {
            // Wraps the raw library device with a logger factory that discards output and uses
            // default options, then goes through the IBleDevice overload, which chooses the
            // identity-based path when the wrapper carries a device identity.
            var cpdBleDevice=new CpdBleDevice(null,bleDevice,DeviceIdHelpers.CreateDeviceIdFromBleDevice(bleDevice), new NullLoggerFactory());
            return ConnectAsync(cpdBleDevice, new WirelessSessionConnectionOptions());
        }

        public override Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice)
        {
            return ConnectAsync(bleDevice, new WirelessSessionConnectionOptions());
        }

        /// <summary>
        /// Connects to the given device, using its device identity when one is known.
        /// </summary>
        public Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice, WirelessSessionConnectionOptions options)
        {
            // Rejects anything that is not a CpdBleDevice backed by a library device, so the cast
            // in the next check cannot fail.
            if(!(bleDevice is CpdBleDevice bleDeviceCpd && bleDeviceCpd.NibelungBleDevice != null))
                throw new ArgumentException("Device must be of type CpdBleDevice",nameof(bleDevice));
            if(((CpdBleDevice)bleDevice).DeviceIdentity!=null)
                return ConnectUsingDeviceIdentityAsync(bleDevice,options);
            // Without a device identity the call goes to the three-argument overload with no
            // cancellation.
            return ConnectAsync(bleDevice,options,CancellationToken.None);
        }

        /// <summary>
        /// Subscribe on scanning events from the CPD
        /// </summary>
        protected override void SubscribeToScanEvents(Protocols detectionProtocols)
        {           
            // Only a protocol set containing the BLE flag subscribes to scan updates; any other
            // set leaves this session without scan events.
            if (detectionProtocols.HasFlag(Protocols.Ble))
            {
                Cpd.OnScannedDevicesUpdates += DeviceFoundEvent;
            }
        }

        /// <summary>
        /// Unsubscribe from existing scanning events from the CPD.
        /// </summary>
        protected override void UnsubscribeFromScanEvents()
        {
            // The null check lets unsubscribing run even for a session built with a null CPD
            // object.
            if (Cpd != null)
            {
                Cpd.OnScannedDevicesUpdates -= DeviceFoundEvent;
            }
        }

        private void DeviceFoundEvent(object sender, ScannedDeviceUpdateEventArgs e)
        {
            CpdBleDevice FoundDevice;
            IAdStore myAdStoreType;
            // The first event for an address creates and caches the device; later events reuse
            // that instance. Example: two updates for the same address both resolve to the cached
            // object, and only the first one logs a creation.
            lock (_devicesFoundLock)
            {
                if (!_devicesFound.TryGetValue(e.BleDevice.ActualAddress, out FoundDevice))
                {
                    var newDeviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(e.BleDevice);
                    //Create new CPD BLE device
                    FoundDevice = new CpdBleDevice(null, e.BleDevice, newDeviceId,null);
                    _devicesFound.TryAdd(e.BleDevice.ActualAddress, FoundDevice);
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"Creating CpdBleDevice: ActualAddress={e.BleDevice.ActualAddress}, DeviceId={newDeviceId}");
                    }
                }
            }

            // A new advertisement store wrapper is built for every event, outside the lock, so
            // processing does not hold up other scan events.
            var myTransData = new CpdAdStoreWrapper();

            myAdStoreType = myTransData.CreateAdStoreWrapper(e.BleDevice, null);

            // Errors from processing are logged and swallowed, so they never propagate back into
            // the CPD event source; with no AdvertisementNodeProcessor set, the event only updates
            // the cache.
            try
            {
                AdvertisementNodeProcessor?.Process(FoundDevice,myAdStoreType);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Error processing BLE Device. Address: {e.BleDevice.Address}, First time device is seen: {e.Added}");
            }
        }

        /// <summary>
        /// Create the Cpd implementation of the ScanController.
        /// </summary>
        protected override IScanController CreateScanController(DiscoverStartOptions discoverStartOptions)
        {
            // The scan controller supports BLE only; any protocol set without the BLE flag throws
            // InvalidOperationException.
            if (!discoverStartOptions.DetectionProtocols.HasFlag(Protocols.Ble))
            {
                throw new InvalidOperationException($"Cannot instantiate Scan-Controller from Detection-Protocols: {discoverStartOptions.DetectionProtocols}");
            }
            // The scan interval, window, minimum scan time and maximum gap come from
            // configuration, while the overall duration comes from the discover options.
            var scanParameters = new ScanParameters(true, false, discoverStartOptions.Duration, TimeSpan.FromMilliseconds(ScanIntervalMs), TimeSpan.FromMilliseconds(ScanWindowMs),
                TimeSpan.FromMilliseconds(MinimumScanTimeMs), TimeSpan.FromMilliseconds(MaxTimeBetweenScanSchedulesMs));
            Logger.Trace("[CpdWirelessSession] Creating BLE-Only Scan controller");
            return new CpdScanController(Cpd, scanParameters);
        }

        /// <summary>
        /// Callback when the driver fails to read the advertisement package.
        /// Provide the implementation specific node to drive to outside.
        /// </summary>
        protected override void FatalConnectAndReadErrorEvent(object a, FatalConnectAndReadErrorEventArgs args)
        {
            // SingleOrDefault yields null when no fitting node matches the BLE address and throws
            // InvalidOperationException when more than one does; the args are then forwarded with
            // that node attached.
            var foundNode = FittingNetworkNodes.SingleOrDefault(x => IsCpdAddress(x.Address, args.BleAddress));
            args.Node = foundNode;
            InvokeOnFatalConnectAndReadErrorEvent(args);

        }

        /// <summary>
        /// Plain string equality between the reported address and the one derived from the network
        /// address, so any difference in case or formatting gives false.
        /// </summary>
        internal static bool IsCpdAddress(FittingNetworkAddress networkAddress, string address)
        {
            var cpdIrkFittingAddress = CPDHelpers.TryGetBleAddress(networkAddress);
            return address == cpdIrkFittingAddress;
        }

        /// <inheritdoc/>
        internal override IHostDeviceResolver CreateHostDeviceResolver(IReadOnlyList<byte[]> irkList) =>
                new CpdHostDeviceResolver(irkList?.ToArray());

        /// <summary>
        /// Connect using Device Identity - CPD service only available through this method. 
        /// </summary>
        public async Task<WirelessConnectionResult> ConnectUsingDeviceIdentityAsync(IBleDevice device, WirelessSessionConnectionOptions connectionOptions = null)
        {
            // A device that is not a CpdBleDevice throws ArgumentException before any connection
            // attempt.
            var cpdBleDevice = (device as CpdBleDevice) ??
                               throw new ArgumentException("Device must be of type CpdBleDevice", nameof(device));
            //Copy connection options provided from the caller here, in case caller doesn't provide connectionOptions at all.
            connectionOptions ??= new WirelessSessionConnectionOptions();
            //Always disable bonding when performing connected inquiry and authentication.
            connectionOptions.PerformBonding = false;

            // Order matters: the link is set up with retries first, then the MTU is negotiated,
            // and only then do the post-connect steps run over it. An options object passed in by
            // the caller keeps PerformBonding set to false afterwards.
            await PerformDirectConnect(cpdBleDevice,connectionOptions.NumberOfRetries).ConfigureAwait(false);

            await cpdBleDevice.NegotiateMtu().ConfigureAwait(false);
            try
            {
                //Perform connected inquiry and look for the device being connected.
                return await PostConnectSteps(cpdBleDevice, connectionOptions).ConfigureAwait(false);
            }
            catch
            {
                // If the post-connect steps fail, the link is dropped before the original
                // exception is rethrown, so the caller is not left with a half-set-up connection.
                await cpdBleDevice.Disconnect().ConfigureAwait(false);
                throw;
            }
        }

        /// <inheritdoc />
        public Task<WirelessConnectionResult> ConnectUsingDeviceIdentityAsync(NibelungBleDevice device, 
                                                                       WirelessSessionConnectionOptions connectionOptions = null)
        {
            // Wraps the raw library device the same way the other overloads do before delegating.
            var freed = new CpdBleDevice(null, device,
        DeviceIdHelpers.CreateDeviceIdFromBleDevice(device), new NullLoggerFactory());
            return ConnectUsingDeviceIdentityAsync(freed, connectionOptions);
        }

        private async Task<NibelungBleDevice> PerformDirectConnect(CpdBleDevice device, int retries)
        {
            // Counts i down from retries - 1 to 0, so the logged attempt number retries - i runs
            // 1, 2, up to retries. Example: retries = 3 gives attempts 1, 2, 3, and a third
            // failure throws WirelessSessionException wrapping that last exception. With retries
            // of 0 or less the loop never runs and InvalidOperationException is thrown.
            for (var i = retries - 1; i >= 0; --i)
            {
                try
                {
                    await device.ConnectUsingDeviceIdentity(device.DeviceIdentity,
                        DirectConnectParameters.MinConnectionIntervalMs,
                        DirectConnectParameters.MaxConnectionIntervalMs, DirectConnectParameters.ConnLatency,
                        DirectConnectParameters.HighPriority,
                        TimeSpan.FromMilliseconds(DirectConnectParameters.SupervisionTimeoutMs),
                        CancellationToken.None).ConfigureAwait(false);
                    return device.NibelungBleDevice;
                }
                catch (Exception e)
                {
                    Logger.Warn(e, $"Connect using DeviceIdentity attempt {retries - i} failed");
                    if (i == 0)
                    {
                        throw new WirelessSessionException(WirelessSessionConnectionFailureType.InternalError,
                            "Connect using DeviceIdentity failed", e);
                    }

                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }
            }
            
            throw new InvalidOperationException("Connect using DeviceIdentity failed");
        }
        /// <summary>
        /// Connection interval of 10 to 20 ms, peripheral latency of 4 and a supervision timeout of
        /// 2000 ms. The BLE rule that the timeout must exceed (1 + latency) × max interval × 2
        /// holds: (1 + 4) × 20 × 2 = 200 ms, well under 2000 ms.
        /// </summary>
        private static class DirectConnectParameters
        {
            // Copied from prepare...
            public const int MinConnectionIntervalMs = 10;//ms
            public const int MaxConnectionIntervalMs = 20;//ms
            public const ushort ConnLatency = 4; //times the connection interval.
            public const ushort SupervisionTimeoutMs = 2000; //2s.
            public const bool HighPriority = true;
        }
        /// <summary>
        /// Enable the HA to act like it is plugged into LoanerConnector
        /// <param name="device">
        /// Which device to use LoLA on
        /// </param>
        /// <param name="messageTransformer">
        /// The message transformer used to authenticate the HA
        /// </param>
        /// </summary>
        public ILolaServiceClient EnableLoLAAsync(NibelungBleDevice device, IGNMessageTransformer messageTransformer)
        {
            // Wraps the raw device as ConnectAsync does and delegates to EnableLoLA; the client is
            // returned directly rather than as a task.
            var freed = new CpdBleDevice(null, device,
                DeviceIdHelpers.CreateDeviceIdFromBleDevice(device), new NullLoggerFactory());
            return EnableLoLA(freed, messageTransformer);
        }

        internal override IConnectionTokenProvider CreateConnectionTokenProvider(DiscoverStartOptions discoverStartOptions)
        {                
            // The provider hands out 3 low-priority connections, then 2 high-priority ones.
            return new ConnectionTokenProviderCpd(3, 2);
        }

        protected override IFittingAuthenticator CreateFittingAuthenticator()
        {
            // The authenticator shares this session's CPD object, so when the session owns that
            // object, disposing the session also disposes the object the authenticator uses.
            return new NoahLinkWirelessFittingAuthenticator(new NLogLoggerFactory(), Cpd);
        }

        protected override void Dispose(bool disposing)
        {
            // An injected CPD object is left to its creator; only one made by the parameterless
            // constructor is disposed here, before the base class cleans up.
            if (_disposeCpdInstance)
            {
                Cpd.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
