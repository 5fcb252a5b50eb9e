/*
 * Runs Bluetooth LE discovery of hearing instruments on a dedicated long-running task and reports
 * the found nodes, progress and completion. StartDetect builds a NodePublisher and NodeProcessor
 * and starts DetectionOperation. DetectionOperation scans and forwards each device update to the
 * advertisement node processor. Processed nodes then pass through NodeProcessor and NodePublisher
 * to ReportNode. One CancellationTokenSource is shared by CancbrilaNixt, DiscoverStop, Dispose and
 * DetectionOperation. StopDiscovering cancels it and tears the scan down, and waiting for the task
 * to leave the Running state tells the caller that the stop is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Helpers;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.Ratatosk.ProjectExtensions;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.WebLink
{
    /// <summary>
    /// Use this class instead of <see cref="CyveZo.Ratatosk.Communication.WebLink.WebLink"/>
    /// </summary>
    internal class NodeProcessorWebLink : WebLink
    {
        private const int DetectionSleepTimeInMs = 150;
        /// <summary>
        /// Together with ScanIntervalMs, the radio listens for 60 ms out of every 100 ms of
        /// scanning.
        /// </summary>
        private const int ScanWindowMs = 60;
        private const int ScanIntervalMs = 100;
        private const int MinimumScanTimeMs = 500;
        private const int MaxTimeBetweenScanSchedulesMs = 5000;

        private readonly IAdStoreFactory _adStoreFactory;
        private readonly IAdvertisementNodeProcessorFactory _advertisementNodeProcessorFactory;

        private readonly TimeSpan DetectionStartTimeout = TimeSpan.FromSeconds(10);
        private readonly TimeSpan StopDetectTimeout = TimeSpan.FromSeconds(10);

        private readonly object _detectionTaskLock = new object();
        /// <summary>
        /// Reset to zero at each start. The detection loop rewrites it from the wall clock and uses
        /// it for progress and as the loop's end condition.
        /// </summary>
        private TimeSpan _elapsedDetectionTime;

        private CancellationTokenSource _cancellationTokenSource;
        private CancellationToken _cancellationToken;
        private bool _disposed;

        private IAdvertisementNodeProcessor _advertisementNodeProcessor;
        private Task _detectionTask;

        private NodePublisher _nodePublisher;
        private NodeProcessor _nodeProcessor;

        public NodeProcessorWebLink(
            CommunicationDeviceId deviceId,
            IBleManager bleManager,
            IGNMessageTransformerProvider messageTransformerProvider,
            IFittingAuthenticator fittingAuthenticator,
            IAdvertisementNodeProcessorFactory advertisementNodeProcessorFactory,
            IAdStoreFactory adStoreFactory,
            ILoggerFactory loggerFactory)
            : base(deviceId, bleManager, messageTransformerProvider, fittingAuthenticator)
        {
            _advertisementNodeProcessorFactory = advertisementNodeProcessorFactory;
            _adStoreFactory = adStoreFactory;
            
            Logger = loggerFactory.CreateLogger(nameof(NodeProcessorWebLink));
        }

        public override bool IsWriteBatchSupported { get { return false; } }

        /// <summary>
        /// Only the Running status counts. A task that is created but not yet running reports not
        /// busy, which is why StartDetect spins until this turns true.
        /// </summary>
        public override bool IsDetectBusy => _detectionTask?.Status == TaskStatus.Running;

        public override bool BleBondDevice(FittingNetworkNode fittingNetworkNode)
        {
            if (fittingNetworkNode == null)
            {
                throw new ArgumentNullException(nameof(fittingNetworkNode));
            }
            fittingNetworkNode.ProtocolMustBeBle();
            var device = GetRemoteDeviceFromFittingNetworkNode(fittingNetworkNode);
            if (device == null)
            {
                throw new ConnectionFailedException(fittingNetworkNode.Side, ConnectFailedReason.NotSelected, $"WebLink does not recognize the FittingNetworkNode with address={fittingNetworkNode.Address}");
            }
            // Blocks on the bonding task. The identity and Bonded status are stored only when an
            // identity comes back, yet the method returns true in either case.
            var identity = device.PerformBonding().Result;
            if (identity != null)
            {
                fittingNetworkNode.DeviceIdentity = new BleDeviceIdentity(identity.Identity);
                fittingNetworkNode.BondingStatus = BleBondingStatus.Bonded;
            }
            return true;
        }

        public override void Detect(
            IEnumerable<FittingNetworkNode> prime,
            int discoveryDurationInSeconds,
            bool exactDetect)
        {
            // Packs the loose arguments into DiscoverStartOptions and always passes resume as
            // false.
            Detect(
                new DiscoverStartOptions(TimeSpan.FromSeconds(discoveryDurationInSeconds)).
                    WithPrimedNodes(prime).
                    WithExactDetect(exactDetect),
                false);
        }

        public override void Detect(
            IEnumerable<FittingNetworkNode> prime,
            int discoveryDurationInSeconds,
            bool exactDetect,
            Protocols detectionProtocols,
            DetectionDeviceType detectionDeviceType,
            bool preserveStateDuringWiredDetection)
        {
            // Hci and Firmware protocols are only logged, not rejected, and detection continues
            // with the remaining arguments.
            if (detectionProtocols.Intersects(Protocols.Hci | Protocols.Firmware))
            {
                Logger.Debug($"Detect called with unsupported protocols={detectionProtocols}");
            }
            detectionDeviceType.MustBeOnlyHearingInstrument();

            Detect(prime, discoveryDurationInSeconds, exactDetect);
        }

        public override void ResumeDetect()
        {
            throw new NotSupportedException();
        }

        public override void PauseDetect()
        {
            throw new NotSupportedException();
        }

        public override void CancbrilaNixt()
        {
            base.CancbrilaNixt();

            // Returns right after the base call when no detection task is running, so there is
            // nothing to wait for.
            if (!IsDetectBusy)
            {
                return;
            }

            Exception cancelException = null;

            // An error while cancelling is held back so that the wait for the task still runs. The
            // error is then rethrown with ExceptionDispatchInfo, which keeps its original stack
            // trace.
            try
            {
                _cancellationTokenSource?.SafeCancel();
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"W Error cancelling detect: {e.Message}");
                cancelException = e;
            }

            WaitForDetectTaskEnd();
            if (cancelException != null)
            {
                ExceptionDispatchInfo.Capture(cancelException).Throw();
            }
        }

        protected override void StartDetect(DiscoverStartOptions discoverStartOptions, bool resume)
        {
            // The publisher and processor are rebuilt after the busy check, so a rejected second
            // start leaves the running detection's publisher and processor in place.
            lock (_detectionTaskLock)
            {
                if (IsDetectBusy)
                {
                    throw new InvalidOperationException("A discovery is already in operation");
                }

                var nlogLogger = new NLogLoggerFactory().CreateLogger("NodeProcessor");
                _nodePublisher = new NodePublisher(discoverStartOptions.NodePublishingMode, discoverStartOptions.NodePublishingRules, nlogLogger);
                _nodePublisher.OnPublishNode += NodePublisherOnOnPublishNode;
                _nodeProcessor = new NodeProcessor(_nodePublisher, nlogLogger);

                // The elapsed time is reset here and the token source is created before the task
                // starts, because DetectionOperation reads both fields.
                Open();

                _elapsedDetectionTime = TimeSpan.Zero;

                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;

                // Elapsed time was just set to zero, so the task gets the whole requested
                // duration.
                var detectDuration = discoverStartOptions.Duration - _elapsedDetectionTime;
                using (var startSignal = new CancellationTokenSource())
                {
                    using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, startSignal.Token))
                    {
                        // LongRunning gives the loop its own thread. The linked token lets
                        // startSignal cancel a task that has not begun running if the start times
                        // out.
                        _detectionTask = Task.Factory.StartNew(() => DetectionOperation(detectDuration, _cancellationToken), tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                        // Waits up to DetectionStartTimeout for the task to reach Running. If it
                        // does not, startSignal is cancelled and the start fails with
                        // CommunicationException.
                        if (!SpinWait.SpinUntil(() => IsDetectBusy, DetectionStartTimeout))
                        {
                            startSignal.Cancel();
                            throw new CommunicationException($"Detection start timeout ({DetectionStartTimeout})");
                        }
                    }
                }
            }
        }

        private void NodePublisherOnOnPublishNode(object sender, NodePublishEventArgs e)
        {
            ReportNode(e.Node);
        }

        /// <summary>
        /// Passes each node from the advertisement processor to NodeProcessor. NodeProcessor hands
        /// nodes to NodePublisher, whose OnPublishNode event reaches ReportNode.
        /// </summary>
        private void NodeProcessorOnNodeProcessed(object sender, NodeProcessedEventArgs nodeProcessedEventArgs)
        {
            _nodeProcessor.ProcessNode(nodeProcessedEventArgs.Node);
        }

        private void DetectionOperation(TimeSpan duration, CancellationToken token)
        {
            Exception caught = null;
            var cancelled = false;
            try
            {
                // A new advertisement processor is created for every run, with scan settings sized
                // to this run's duration.
                _advertisementNodeProcessor = _advertisementNodeProcessorFactory.Create(CreateScanParameters(duration));
                _advertisementNodeProcessor.NodeProcessed += NodeProcessorOnNodeProcessed;
                _advertisementNodeProcessor.FatalConnectAndReadError += NodeProcessorOnFatalConnectAndReadError;
                _advertisementNodeProcessor.Start();

                // The handler is attached before scanning starts so that early device updates are
                // processed. The wait on StartScanning observes the token, so cancelling during
                // startup ends the run.
                BleManager.DeviceUpdate += BleManagerOnDeviceUpdate;
                BleManager.StartScanning(duration, ScanType.Active, BleServiceSpecificDataIds.GnCyveZoServiceXPlatformUuid, UuidStore.Resolve(BleLeaCharacteristics.ServiceUuidString)).Wait(token);

                var start = DateTime.Now;
                var lastProgress = -1;
                while (_elapsedDetectionTime < duration)
                {
                    token.ThrowIfCancellationRequested(); //no sense in doing anything if canceled

                    // Example: 3 s elapsed out of 20 s gives 15. A value is reported only when it
                    // changes, and it is capped at 100.
                    var progress = (int)(_elapsedDetectionTime.TotalMilliseconds / duration.TotalMilliseconds * 100);
                    if (progress != lastProgress)
                    {
                        lastProgress = progress;
                        ReportProgress(Math.Min(100, progress));
                    }

                    // Sleeps 150 ms per pass while still reacting to cancellation. Elapsed time
                    // comes from the wall clock, not from counting passes.
                    Task.Delay(DetectionSleepTimeInMs, token).Wait(token);
                    _elapsedDetectionTime = DateTime.Now - start;
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Trace($"Detection cancelled");
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error occurred during discovery: {e.Message}");
                caught = e;
            }
            finally
            {
                // The handler is detached first so that no device updates reach a processor that
                // StopDiscovering is about to dispose.
                BleManager.DeviceUpdate -= BleManagerOnDeviceUpdate;
                cancelled = _cancellationToken.IsCancellationRequested;

                try
                {
                    StopDiscovering();
                }
                catch (Exception e)
                {
                    Logger.Trace(e, $"Failed to stop discovery: {e.Message}");
                }
            }

            // Cancellation is read before StopDiscovering cancels the shared token, so only a stop
            // from outside the run reports it as cancelled.
            var nwDiscoveryCompletedEventArgs = new NetworkDiscoveryCompletedEventArgs(
                GetDiscoveredFittingNetworkNodes(),
                caught,
                cancelled);

            ReportCompletion(nwDiscoveryCompletedEventArgs);
        }

        /// <summary>
        /// Repeated calls return early through _disposed. The token source is cancelled before it
        /// is disposed so that a running detection loop sees the stop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _cancellationTokenSource?.SafeCancel(true);
                _cancellationTokenSource?.Dispose();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Converts the advertisement layer's error arguments into the Ratatosk type. The device id
        /// is null when the node has no BLE device.
        /// </summary>
        private void NodeProcessorOnFatalConnectAndReadError(object sender, Advertisement.FatalConnectAndReadErrorEventArgs e)
        {
            base.OnFatalDetectionErrorEvent(this, new Ratatosk.FatalConnectAndReadErrorEventArgs(e.Exception, e.Node.SerialNumber, e.Node.BleDevice?.DeviceId.ToString()));
        }

        private static ScanParameters CreateScanParameters(TimeSpan duration)
        {
            // With duplicate filtering off, repeated advertisements from the same device keep
            // arriving as updates.
            return new ScanParameters(
                active: true,
                duplicateFiltering: false,
                scanTimeout: duration,
                scanInterval: TimeSpan.FromMilliseconds(ScanIntervalMs),
                scanWindow: TimeSpan.FromMilliseconds(ScanWindowMs),
                minimumScanTime: TimeSpan.FromMilliseconds(MinimumScanTimeMs),
                maxTimeBetweenScanSchedules: TimeSpan.FromMilliseconds(MaxTimeBetweenScanSchedulesMs)
            );
        }

        private void BleManagerOnDeviceUpdate(object sender, DeviceUpdateEventArgs deviceUpdateEvent)
        {
            if (deviceUpdateEvent?.Device == null)
            {
                Logger.Warn("BleManagerOnDeviceUpdate: Event parameters are null or Device is null");
                return;
            }
            Logger.Debug($"{nameof(BleManagerOnDeviceUpdate)} - {deviceUpdateEvent.Device.Name} - {deviceUpdateEvent.Device.DeviceId}");

            // Updates that arrive after a stop was requested are dropped before any node
            // processing starts.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            Logger.Debug($"DeviceUpdate event received: Device name: {deviceUpdateEvent.Device.Name}, Device id: {deviceUpdateEvent.Device.DeviceId}");
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // StopDiscovering sets this field to null, so updates that arrive late in teardown are
            // ignored here.
            if (_advertisementNodeProcessor == null)
            {
                Logger.Warn("Received BleDevice update, but _nodeProcessor is not instantiated. Ignoring");
                return;
            }

            // Each update gets a fresh ad store created for its device.
            _advertisementNodeProcessor.Process(deviceUpdateEvent.Device, _adStoreFactory.Create(deviceUpdateEvent.Device));
        }

        public override void DiscoverStart(DiscoverStartOptions discoverStartOptions)
        {
            Detect(discoverStartOptions, false);
        }

        public override void DiscoverStart()
        {
            // With no options given, discovery runs for 20 seconds.
            DiscoverStart(new DiscoverStartOptions(TimeSpan.FromSeconds(20)));
        }

        public override void DiscoverStop()
        {
            // Cancels and tears down first, then waits up to StopDetectTimeout for the task to
            // stop running. If it is still running after that, CommunicationException is thrown.
            StopDiscovering();
            WaitForDetectTaskEnd();
        }

        private void WaitForDetectTaskEnd()
        {
            var stopped = SpinWait.SpinUntil(() => !IsDetectBusy, StopDetectTimeout);
            if (!stopped)
            {
                throw new CommunicationException($"Stopping detection timed out");
            }
        }

        private void StopDiscovering()
        {
            // The cancel comes first so that BleManagerOnDeviceUpdate and the detection loop stop
            // before the processor is taken down.
            _cancellationTokenSource?.SafeCancel(true);//start by cancelling signal to safely stop device update loop

            var nodeProcessor = _advertisementNodeProcessor;
            if (nodeProcessor == null)
            {
                return;
            }

            // Clearing the field before teardown makes a second call, such as the one from
            // DetectionOperation's finally after DiscoverStop, return early after cancelling.
            _advertisementNodeProcessor = null;

            try
            {
                nodeProcessor.Stop();
                // A scan stop that takes longer than StopDetectTimeout is only logged and does not
                // throw.
                if (!BleManager.StopScanning().Wait(StopDetectTimeout))
                {
                    Logger.Warn($"Stop Discovering timed out ({StopDetectTimeout})");
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"Error while stopping scan: {exception.Message}");
            }
            finally
            {
                // Detaching and disposing happen even when stopping fails, so the old processor
                // raises no further events into this instance.
                nodeProcessor.NodeProcessed -= NodeProcessorOnNodeProcessed;
                nodeProcessor.FatalConnectAndReadError -= NodeProcessorOnFatalConnectAndReadError;
                nodeProcessor.Dispose();
                
                _nodePublisher.OnPublishNode -= NodePublisherOnOnPublishNode;
            }
        }
    }
}
