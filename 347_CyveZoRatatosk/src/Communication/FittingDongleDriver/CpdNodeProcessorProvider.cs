/*
 * Runs one BLE discovery session on the dongle. StartScan builds a node publisher and node
 * processor, a scan controller with timing taken from configuration, and an advertisement node
 * processor set up with a fitting data reader, a host resolver and a connect-and-read strategy; it
 * then resumes scanning. Each scan update from the device goes to DeviceFoundEvent, which keeps
 * one CpdBleDevice per actual address and passes it with its advertisement data to the
 * advertisement processor. Processed nodes go to NodeProcessor, and nodes published by
 * NodePublisher are added to the shared FittingNetworkNodes bag. Fatal connect-and-read errors are
 * matched to a collected node by BLE address and raised through OnFatalDetectionError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.Domain;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.Container;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using CyveZo.Ratatosk.FittingDongleDriver.Helpers;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.XPlatform.Logging;
using CyveZo.Ratatosk.Communication;
using Uuid = CyveZo.XPlatform.Ble.Contracts.Uuid;
using CyveZo.Ratatosk.Communication.Advertisement.CooldownService;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver
{
    internal sealed class CpdNodeProcessorProvider : IDisposable
    {
        /// <summary>
        /// Each timing property reads configuration every time it is accessed and falls back to
        /// defaults of 60, 100, 500 and 5000 ms. StartScan reads all four once into ScanParameters.
        /// </summary>
        static int ScanWindowMs
        {
            get => RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(ScanWindowMs), 60);
        }

        static int ScanIntervalMs
        {
            get => RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(ScanIntervalMs), 100);
        }

        static int MinimumScanTimeMs
        {
            get => RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(MinimumScanTimeMs), 500);
        }

        static int MaxTimeBetweenScanSchedulesMs
        {
            get => RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(MaxTimeBetweenScanSchedulesMs),
                5000);
        }

        /// <summary>
        /// Set only when BLE detection is requested in StartScan and cleared in StopScan. Because
        /// DeviceFoundEvent calls it with ?., scan updates that arrive after it is cleared are
        /// dropped.
        /// </summary>
        IAdvertisementNodeProcessor _advertisementNodeProcessor;

        /// <summary>
        /// Serialises additions to FittingNetworkNodes from publish events.
        /// </summary>
        readonly object _lockObject = new();

        NodeProcessor _nodeProcessor;
        NodePublisher _nodePublisher;
        IScanController _scanController;

        /// <summary>
        /// One CpdBleDevice per actual BLE address for the whole scan, so repeated advertisements
        /// from the same address reuse the same object. It is cleared at each StartScan and guarded
        /// by _devicesFoundLock.
        /// </summary>
        readonly Dictionary<Address, CpdBleDevice> _devicesFound =
            new();

        readonly object _devicesFoundLock = new();

        /// <summary>
        /// Shared by the NodeProcessor logger and every CpdBleDevice created in DeviceFoundEvent.
        /// </summary>
        readonly NLogLoggerFactory _loggerFactory = new();

        internal ICPDevice _cpd;

        /// <summary>
        /// The caller supplies the bag; this class only adds to it and never clears it.
        /// </summary>
        public CpdNodeProcessorProvider(ICPDevice cpd, ConcurrentBag<FittingNetworkNode> nodes)
        {
            _cpd = cpd;
            FittingNetworkNodes = nodes;
        }

        public ConcurrentBag<FittingNetworkNode> FittingNetworkNodes { get; }

        /// <summary>
        /// Raised when the advertisement processor reports a fatal error and when resuming the scan
        /// fails. Before it is raised, the args' Node is set to the collected node whose address
        /// matches.
        /// </summary>
        internal event EventHandler<FatalConnectAndReadErrorEventArgs> OnFatalDetectionError;

        /// <summary>
        /// The order matters. The publisher must exist before the node processor that uses it, and
        /// the scan controller must exist before the container's strategy factory passes it on. The
        /// advertisement processor is started before scan events are subscribed and the scan is
        /// resumed, so the first device update finds a running processor.
        /// </summary>
        public void StartScan(DiscoverStartOptions discoverStartOptions)
        {
            ILogger logger = _loggerFactory.CreateLogger("NodeProcessor");

            _nodePublisher =
                new NodePublisher(discoverStartOptions.NodePublishingMode, discoverStartOptions.NodePublishingRules,
                    logger);
            _nodeProcessor = new NodeProcessor(_nodePublisher, logger);

            // Copied once so the checks and the projection below enumerate the primed nodes only
            // once.
            FittingNetworkNode[] primeNodes = discoverStartOptions.PrimedNodes.ToArray();

            // Only Duration comes from the options; the scan interval, window, minimum scan time
            // and maximum time between schedules come from the configuration properties.
            ScanParameters scanParameters = new ScanParameters(
                true,
                false,
                discoverStartOptions.Duration,
                TimeSpan.FromMilliseconds(ScanIntervalMs),
                TimeSpan.FromMilliseconds(ScanWindowMs),
                TimeSpan.FromMilliseconds(MinimumScanTimeMs),
                TimeSpan.FromMilliseconds(MaxTimeBetweenScanSchedulesMs)
            );

            // Throws InvalidOperationException when the Ble flag is missing. This happens before
            // any processor or event is hooked up, but after _nodePublisher and _nodeProcessor
            // were already replaced.
            _scanController = CreateScanController(discoverStartOptions.DetectionProtocols, scanParameters);

            NodeProcessorConfiguration nodeProcessorConfig = CreateNodeProcessorConfiguration();

            IHostDeviceResolver resolver;
            // Identity blobs are passed only when ExactDetect is set, there is at least one primed
            // node, and every primed node has a DeviceIdentity. Example: with two primed nodes
            // where one lacks an identity, the resolver gets null.
            if (discoverStartOptions.ExactDetect && primeNodes.Any())
                if (primeNodes.All(e => e.DeviceIdentity != null))
                    resolver = new CpdHostDeviceResolver(primeNodes
                        .Select(primeNode => primeNode.DeviceIdentity.BleDeviceIdentityBlob).ToArray());
                else
                    resolver = new CpdHostDeviceResolver(null);
            else
                resolver = new CpdHostDeviceResolver(null);

            // The advertisement processor takes the same DetectionDeviceType, so only None is refused.
            DetectionDeviceType ConvertDetectionDeviceType(DetectionDeviceType detectionDeviceType)
            {
                return detectionDeviceType switch
                {
                    DetectionDeviceType.None => throw new InvalidOperationException("detectionDeviceType cannot be None"),
                    _ => detectionDeviceType
                };
            }

            // Cleared so that no CpdBleDevice from an earlier scan is reused.
            lock (_devicesFoundLock)
            {
                _devicesFound.Clear();
            }

            // if cpd enabled
            if (discoverStartOptions.DetectionProtocols.HasFlag(Protocols.Ble))
            {
                // Read data directly from advertisement
                HardwareHiRawFittingDataReader rawReader = new();

                // Null when the model isn't read; it is only passed on in the ReadDeviceModel
                // branch below.
                HardwareHiDeviceModelReader? modelReader = discoverStartOptions.ReadDeviceModel 
                    ? new HardwareHiDeviceModelReader() : null;

                (uint numberOfConnections, uint numberOfDrepecatedConnections) = discoverStartOptions.NumberOfAvailableConnections;
                
                FittingDataReader fittingDataReader;
                if (discoverStartOptions.ReadDeviceModel)
                {
                    fittingDataReader = new FittingDataAndDeviceModelReader(
                        rawReader, 
                        modelReader, 
                        new ConnectionTokenProviderCpd((int)numberOfConnections, (int)numberOfDrepecatedConnections), 
                    true);
                }
                else
                {
                    fittingDataReader = new FittingDataReader(
                        rawReader, 
                        new ConnectionTokenProviderCpd((int)numberOfConnections, (int)numberOfDrepecatedConnections), 
                    true);
                }
                
                // The legacy and connect-and-read strategies are registered as factories that
                // receive the processor host. The connect-and-read factory reads _scanController
                // and uses the same nodeProcessorConfig instance that is finished below.
                AdvertisementNodeContainer container = new AdvertisementNodeContainer()
                    .With<IFittingDataReader>(fittingDataReader)
                    .With(resolver)
                    .With<IAdvertisementLegacyNodeStrategy>(host => new StandardLegacyStrategy(host))
                    .With<IAdvertisementConnectAndReadNodeStrategy>(host =>
                        GetConnectAndReadNodeStrategy(host, _scanController, fittingDataReader, nodeProcessorConfig));

                // Set after the container is built but before the processor is constructed, so
                // both the processor and the strategy see these values on the shared config
                // object.
                nodeProcessorConfig.NegotiateMTUForConnectAndRead = true;
                // Throws for None. At that point the scan controller already exists but the
                // processor hasn't been created and the scan hasn't been resumed.
                nodeProcessorConfig.DetectionDeviceType = ConvertDetectionDeviceType(discoverStartOptions.DetectionDeviceType);
                LogTrace($"Detection using config: {nodeProcessorConfig}");

                _advertisementNodeProcessor = new AdvertisementNodeProcessor(container, nodeProcessorConfig);
                _advertisementNodeProcessor.NodeProcessed += AdvertisementNodeCreatedEvent;
                _advertisementNodeProcessor.FatalConnectAndReadError +=
                    AdvertisementNodeProcessorOnFatalConnectAndReadError;
                _nodePublisher.OnPublishNode += OnAdvertisementNodePublished;

                _advertisementNodeProcessor.Start();
            }

            SubscribeToScanEvents(discoverStartOptions.DetectionProtocols);

            LogTrace($"Starting {discoverStartOptions.DetectionProtocols} scan with parameters: {scanParameters}");

            try
            {
                // Blocks until the resume completes. Wait wraps a fault in an AggregateException,
                // which is passed to the fatal-error event and then rethrown to the caller.
                _scanController.RequestResumeScan().Wait();
            }
            catch (Exception e)
            {
                FatalConnectAndReadErrorEvent(this,
                    new FatalConnectAndReadErrorEventArgs(e, null, null));
                throw;
            }
        }

        /// <summary>
        /// Fields are copied to locals and set to null before teardown, so DeviceFoundEvent stops
        /// passing devices as soon as the field is cleared. Every step checks for null, so calling
        /// this without a successful StartScan does nothing harmful. A later Dispose won't dispose
        /// these objects again.
        /// </summary>
        public void StopScan()
        {
            UnsubscribeFromScanEvents();
            if (_nodePublisher != null)
            {
                _nodePublisher.OnPublishNode -= OnAdvertisementNodePublished;
            }

            IAdvertisementNodeProcessor processor = _advertisementNodeProcessor;
            _advertisementNodeProcessor = null;
            IScanController scanController = _scanController;
            _scanController = null;

            if (processor != null)
            {
                try
                {
                    processor.NodeProcessed -= AdvertisementNodeCreatedEvent;
                    processor.FatalConnectAndReadError -= AdvertisementNodeProcessorOnFatalConnectAndReadError;
                    // An error from Stop is only logged; Dispose still runs in finally.
                    processor.Stop();
                }
                catch (Exception e)
                {
                    LogError(e, "Exception in StopScan");
                }
                finally
                {
                    processor.Dispose();
                }
            }

            if (scanController != null)
            {
                try
                {
                    // Blocks until the suspend completes; an exception is logged and the
                    // controller is still disposed.
                    scanController.SuspendScan().Wait();
                    LogTrace("Scan is stopped");
                }
                catch (Exception e)
                {
                    LogError(e, "Exception in StopScan");
                }
                finally
                {
                    scanController.Dispose();
                }
            }
        }


        /// <summary>
        /// Only BLE detection subscribes to scan updates, which matches the check in
        /// CreateScanController.
        /// </summary>
        void SubscribeToScanEvents(Protocols detectionProtocols)
        {
            if (detectionProtocols.HasFlag(Protocols.Ble))
            {
                _cpd.OnScannedDevicesUpdates += DeviceFoundEvent;
            }
        }

        void UnsubscribeFromScanEvents()
        {
            if (_cpd != null)
            {
                _cpd.OnScannedDevicesUpdates -= DeviceFoundEvent;
            }
        }

        /// <summary>
        /// Runs once per scan update. Looking up or creating the cached device happens under the
        /// lock, while advertisement processing runs outside it.
        /// </summary>
        void DeviceFoundEvent(object sender, ScannedDeviceUpdateEventArgs e)
        {
            // Resolve CPD BLE device using a dictionary cache
            CpdBleDevice? bleDevice;
            lock (_devicesFoundLock)
            {
                if (!_devicesFound.TryGetValue(e.BleDevice.ActualAddress, out bleDevice))
                {
                    var DeviceId = DeviceIdHelpers.CreateDeviceIdFromBleDevice(e.BleDevice);
                    
                    bleDevice = new CpdBleDevice(null, e.BleDevice, DeviceId, _loggerFactory);
                    _devicesFound.Add(e.BleDevice.ActualAddress, bleDevice);

                    if (IsTraceEnabled)
                    {
                        LogTrace($"Creating CpdBleDevice: ActualAddress={e.BleDevice.ActualAddress}, DeviceId={DeviceId}");
                    }
                }
            }

            // A new ad store wrapper is built from the current update on every call; the cached
            // device is reused, but the ad store is not.
            IAdStore adStore = new CpdAdStoreWrapper()
                .CreateAdStoreWrapper(e.BleDevice, null);

            try
            {
                // An exception is logged with the address and whether the device was first seen in
                // this update, so one failing advertisement doesn't end the handler.
                _advertisementNodeProcessor?.Process(bleDevice, adStore);
            }
            catch (Exception ex)
            {
                LogError(ex,
                    $"Error processing BLE Device. Address: {e.BleDevice.Address}, First time device is seen: {e.Added}");
            }
        }

        /// <summary>
        /// Runs when NodePublisher publishes a node; the lock serialises additions to the shared
        /// bag.
        /// </summary>
        void OnAdvertisementNodePublished(object sender, NodePublishEventArgs e)
        {
            lock (_lockObject)
            {
                FittingNetworkNodes.Add(e.Node);
            }
        }

        /// <summary>
        /// Logs only when error logging is enabled. It then builds this layer's event args from the
        /// exception and the node's serial number and device id, either of which may be null.
        /// </summary>
        void AdvertisementNodeProcessorOnFatalConnectAndReadError(object sender, Advertisement.FatalConnectAndReadErrorEventArgs e)
        {
            if (FittingDongle.Logger != null && FittingDongle.Logger.IsErrorEnabled)
            {
                LogError(e.Exception, "Fatal error event from Connect and Read received: " + e.Exception.Message);
            }

            FatalConnectAndReadErrorEvent(sender, new FatalConnectAndReadErrorEventArgs(e.Exception, e.Node?.SerialNumber, e.Node?.DeviceId?.ToString()));
        }

        /// <summary>
        /// Passes each processed advertisement node to NodeProcessor; nodes it publishes come back
        /// through OnAdvertisementNodePublished.
        /// </summary>
        void AdvertisementNodeCreatedEvent(object sender, NodeProcessedEventArgs e)
        {
            _nodeProcessor.ProcessNode(e.Node);
        }

        /// <summary>
        /// The strategy comes from configuration, with RSSI sorting as the default. A name that
        /// doesn't parse falls back to RSSI sorting and is logged. Enum.TryParse also accepts
        /// numeric strings such as "42" even when no member has that value, and such a value
        /// reaches the default branch and throws.
        /// </summary>
        IAdvertisementConnectAndReadNodeStrategy GetConnectAndReadNodeStrategy(IAdvertisementProcessorHost host,
            IScanController scanController, IFittingDataReader fittingDataReader, NodeProcessorConfiguration nodeProcessorConfiguration)
        {
            string strategyTypeString = RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(ConnectAndReadStrategyType), ConnectAndReadStrategyType.RSSISortingConnectAndReadStrategy.ToString());

            if (!Enum.TryParse(strategyTypeString, out ConnectAndReadStrategyType strategyType))
            {
                strategyType = ConnectAndReadStrategyType.RSSISortingConnectAndReadStrategy;
                LogError("Unknown ConnectAndReadStrategyType: " + strategyTypeString);
            }

            switch (strategyType)
            {
                case ConnectAndReadStrategyType.RSSISortingConnectAndReadStrategy:
                    return new RSSISortingConnectAndReadStrategy(host, scanController, fittingDataReader, nodeProcessorConfiguration);
                case ConnectAndReadStrategyType.StandardConnectAndReadStrategy:
                    return new StandardConnectAndReadStrategy(host, scanController, fittingDataReader, nodeProcessorConfiguration);
                case ConnectAndReadStrategyType.NoConnectAndReadStrategy:
                    // This strategy needs only the host, not the scan controller, reader or
                    // config.
                    return new NoConnectAndReadNodeStrategy(host);
                default:
                    throw new ArgumentException($"The configured ConnectAndReadStrategyType is not supported: {strategyType}");
            }
        }

        /// <summary>
        /// Only BLE is supported; any other protocol set throws before a controller is created.
        /// </summary>
        IScanController CreateScanController(Protocols detectionProtocols, ScanParameters scanParameters)
        {
            if (!detectionProtocols.HasFlag(Protocols.Ble))
            {
                throw new InvalidOperationException($"Cannot instantiate Scan-Controller from Detection-Protocols: {detectionProtocols}");
            }

            LogTrace("Creating BLE-Only Scan controller");
            // Create CPD specific Scan Controller which takes CPD internal limitations and flows into consideration
            return new CpdScanController(_cpd, scanParameters);
        }

        /// <summary>
        /// Builds a new configuration on every call. An unparsable cooldown type falls back to
        /// PowersOfTwo without logging, and the wait per fitting data read defaults to 300 ms.
        /// </summary>
        internal static NodeProcessorConfiguration CreateNodeProcessorConfiguration()
        {
            string cooldownServiceTypeString = RatatoskConfiguration.TryGetSetting(
                "CyveZo.Ratatosk.Communication",
                nameof(CooldownServiceType), CooldownServiceType.PowersOfTwo.ToString());

            if (!Enum.TryParse(cooldownServiceTypeString, out CooldownServiceType cooldownServiceType))
            {
                cooldownServiceType = CooldownServiceType.PowersOfTwo;
            }

            NodeProcessorConfiguration nodeProcessorConfig = new()
            {
                CooldownServiceType = cooldownServiceType,
                WaitTimeForEachFittingDataReadMs = RatatoskConfiguration.TryGetSetting<ushort>(
                    "CyveZo.Ratatosk.Communication",
                    "WaitTimeForEachFittingDataReadMs",
                    300),
            };

            return nodeProcessorConfig;
        }
        /// <summary>
        /// Searches a ToList snapshot of the bag for the node matching the error's BLE address. If
        /// two collected nodes match, SingleOrDefault throws instead of raising the event. The
        /// event's sender is always this instance.
        /// </summary>
        void FatalConnectAndReadErrorEvent(object c, FatalConnectAndReadErrorEventArgs args)
        {
            FittingNetworkNode? nodeInCcoll
                = FittingNetworkNodes.ToList().SingleOrDefault(x => AddressMatches(x.Address, args.BleAddress));

            args.Node = nodeInCcoll;
            OnFatalDetectionError?.Invoke(this, args);
        }

        /// <summary>
        /// Converts the network address to a BLE address string and compares the two with ordinal
        /// string equality.
        /// </summary>
        internal static bool AddressMatches(FittingNetworkAddress networkAddress, string address)
        {
            var networkAddressToBleAddress = CPDHelpers.TryGetBleAddress(networkAddress);
            return address == networkAddressToBleAddress;
        }

        /// <summary>
        /// These level checks let callers skip building log messages when the static logger is
        /// absent or the level is off.
        /// </summary>
        private bool IsTraceEnabled
        {
            get { return FittingDongle.Logger != null && FittingDongle.Logger.IsTraceEnabled; }
        }

        private bool IsDebugEnabled
        {
            get { return FittingDongle.Logger != null && FittingDongle.Logger.IsDebugEnabled; }
        }

        private bool IsInfoEnabled
        {
            get { return FittingDongle.Logger != null && FittingDongle.Logger.IsInfoEnabled; }
        }

        /// <summary>
        /// Trace messages get an "I " prefix, and both LogError overloads use "E ". LogError checks
        /// only that a logger exists, not the error level.
        /// </summary>
        void LogTrace(string message, params object[] args)
        {
            if (!IsTraceEnabled)
            {
                return;
            }
            FittingDongle.Logger.Trace("I " + message, args);
        }

        void LogError(string message, params object[] args)
        {
            if (FittingDongle.Logger == null)
            {
                return;
            }
            FittingDongle.Logger.Error("E " + message, args);
        }
        
        void LogError(Exception ex, string message, params object[] args)
        {
            if (FittingDongle.Logger == null)
            {
                return;
            }
            FittingDongle.Logger.Error(ex, "E " + message, args);
        }

        /// <summary>
        /// Unlike StopScan, this neither suspends the scan nor detaches the processor's handlers.
        /// Once StopScan has run, both fields are null and nothing is disposed twice.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromScanEvents();
            _advertisementNodeProcessor?.Dispose();
            _scanController?.Dispose();
        }
    }
}
