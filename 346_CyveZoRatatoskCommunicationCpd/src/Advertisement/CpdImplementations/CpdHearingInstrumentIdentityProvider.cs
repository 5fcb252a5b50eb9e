/*
 * Looks up a hearing instrument identity for a BLE device by passing the device through an
 * advertisement node processor built around a CPD scan controller. It then copies the resulting
 * node's fields into a HearingInstrumentIdentity, filling defaults where a field is missing. Start
 * must run before any lookup, because it creates the scan controller, the fitting data reader, the
 * strategy container and the synchronizing wrapper that the lookup uses. Stop suspends scanning
 * and tears these parts down, and Dispose releases the same parts once. A null node, or an
 * exception while mapping it, produces an invalid identity.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.Container;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;
using Nibelung.CPD;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    class CpdHearingInstrumentIdentityProvider : IHearingInstrumentIdentityProvider, IDisposable
    {
        /// <summary>
        /// One-second value passed to the node processor on every identity lookup.
        /// </summary>
        private readonly TimeSpan MaxConnectAndReadWaitTime = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Assigned only in Start, where it wraps _nodeProcessorAdv. GetHearingInstrumentIdentity
        /// uses it without a null check, so a lookup before Start throws a NullReferenceException.
        /// </summary>
        private SynchronizedAdvertisementNodeProcessor _nodeProcessor;
        private readonly ILogger _logger;
        private bool _disposed;
        private readonly ICPDevice _cpd;
        private IScanController _scanController;
        private FittingDataReader _fittingDataReader;
        private AdvertisementNodeProcessor _nodeProcessorAdv;

        public CpdHearingInstrumentIdentityProvider(ICPDevice cpd, ILoggerFactory loggerFactory)
        {
            _cpd = cpd;
            if (cpd == null)
                throw new ArgumentNullException(nameof(cpd));
            // A missing logger factory is replaced with a NullLoggerFactory, so _logger is never
            // null.
            if (loggerFactory == null)
                loggerFactory = new NullLoggerFactory();
            _logger = loggerFactory.CreateLogger("CpdHIIdentity");
        }


        public virtual Task<HearingInstrumentIdentity> GetHearingInstrumentIdentity(IBleDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            _logger.Debug($"Getting hearing instrument identity from device: {device.DeviceId} ");

            // The processor is called synchronously here. Its result is wrapped in a completed
            // task, so callers get no asynchrony from this method.
            var advertisementNode = _nodeProcessor.Process(device, MaxConnectAndReadWaitTime);
            if (advertisementNode == null)
            {
                return Task.FromResult(HearingInstrumentIdentity.CreateInvalid());
            }

            // Exceptions raised while mapping the node are logged together with the node and
            // turned into an invalid identity. Exceptions from Process above are not caught here.
            try
            {
                var identity = CreateHearingInstrumentIdentityFromAdvertisementNode(advertisementNode);
                return Task.FromResult(identity);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error creating HearingInstrumentIdentity from AdvertisementNode={advertisementNode}");
                return Task.FromResult(HearingInstrumentIdentity.CreateInvalid());
            }
        }

        private static HearingInstrumentIdentity CreateHearingInstrumentIdentityFromAdvertisementNode(AdvertisementNode advertisementNode)
        {
            // Missing values fall back to defaults: the serial becomes ten zero characters,
            // nullable numbers become 0, flags become false, and GetValueOrDefault yields the
            // type's default. For example, a node with Side null maps to side 0, and one with no
            // OtherProximityAddress gets otherFittingId 0.
            var serialNumber = advertisementNode.SerialNumber ?? "0000000000";
            var bleIdentifier = advertisementNode.BleIdentifier ?? 0;
            var hearingInstrumentFittingId = (int)(advertisementNode.LastFittedId ?? 0);
            var brandInfo = advertisementNode.BrandInfo.GetValueOrDefault();
            var loaderConfigVersion = advertisementNode.ConfigurationVersion;
            var platformName = advertisementNode.PlatformName;
            var deviceConfiguration = advertisementNode.DeviceConfiguration.GetValueOrDefault();
            var side = (int)advertisementNode.Side.GetValueOrDefault();
            var fittingId = advertisementNode.OwnProximityAddress?.Address ?? 0;
            int otherFittingId = advertisementNode.OtherProximityAddress?.Address ?? 0;
            // Only the ExtendedPayload mode marks the device as CSP; every other mode gives false.
            var isCSPDevice = advertisementNode.Mode == AdvertisementNodeMode.ExtendedPayload;
            var optionsForDevice = advertisementNode.OptionsForDevice.GetValueOrDefault();
            var receiverInfoPayload = advertisementNode.ReceiverInfoPayload;
            var privateLabel = advertisementNode.PrivateLabel.GetValueOrDefault();
            var isBimodalPaired = advertisementNode.IsBimodalPaired ?? false;
            var isBimodalPairingSupported = advertisementNode.IsBimodalPairingSupported ?? false;
            var isFlexDevice = advertisementNode.IsFlexDevice ?? false;

            // Arguments are positional, so this order must match the HearingInstrumentIdentity
            // constructor. Note that privateLabel comes before receiverInfoPayload here, although
            // the locals above are declared the other way round.
            return new HearingInstrumentIdentity(serialNumber, bleIdentifier, hearingInstrumentFittingId, brandInfo, loaderConfigVersion, platformName, deviceConfiguration, side, fittingId, otherFittingId, isCSPDevice,
                optionsForDevice, privateLabel, receiverInfoPayload, isBimodalPaired, isBimodalPairingSupported, isFlexDevice);
        }


        public void Stop()
        {
            // Scanning is suspended first, with up to ten seconds to finish, before the controller
            // and processors are torn down. If the wait times out, teardown continues anyway. Stop
            // leaves _disposed false, so a later Dispose calls Dispose on these objects a second
            // time.
            var disposeTask = _scanController?.SuspendScan();
            disposeTask?.Wait(TimeSpan.FromSeconds(10));
            _scanController?.Dispose();
            _nodeProcessorAdv?.Stop();
            _nodeProcessorAdv?.Dispose();
            _nodeProcessor?.Dispose();
            _fittingDataReader?.Dispose();
        }

        public void Start()
        {
            // Trigger scans are allowed, foreground scanning is off, and the current serial may be
            // up to thirty minutes old.
            var scanParameters = new ScanParameters(allowTriggerScan: true, useForegroundScan: false, maxTimeSinceCurrentSerial: TimeSpan.FromMinutes(30));
            _scanController = new CpdScanController(_cpd, scanParameters, true);

            // create needed parts
            var rawDataReader = new HardwareHiRawFittingDataReader();
            var connectionTokenProvider = new ConnectionTokenProviderCpd();
            _fittingDataReader = new FittingDataReader(rawDataReader, connectionTokenProvider, true);

            var config = new NodeProcessorConfiguration();

            // The connect-and-read strategy is built from the same _scanController,
            // _fittingDataReader and config instances that this class holds. The strategies are
            // registered as factories that receive the host.
            var container = new AdvertisementNodeContainer()
                .With<IFittingDataReader>(_fittingDataReader)
                .With<IHostDeviceResolver>(new CpdHostDeviceResolver(null))
                .With<IAdvertisementLegacyNodeStrategy>(host => new StandardLegacyStrategy(host))
                .With<IAdvertisementConnectAndReadNodeStrategy>(host => new StandardConnectAndReadStrategy(host, _scanController, _fittingDataReader, config));

            // create advertisement node processor
            _nodeProcessorAdv = new AdvertisementNodeProcessor(container, config);
            // synchronize the access to it
            _nodeProcessor = new SynchronizedAdvertisementNodeProcessor(_nodeProcessorAdv, false);
        }

        #region IDisposable Support

        /// <summary>
        /// Runs only when disposing is true and the instance is not yet disposed, so repeated calls
        /// do nothing. Unlike Stop, it does not suspend the scan, and it disposes the processor
        /// before the scan controller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // dispose managed state (managed objects)
                _nodeProcessorAdv?.Dispose();
                _scanController?.Dispose();
                _nodeProcessor?.Dispose();
                _fittingDataReader?.Dispose();
                _disposed = true;
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
