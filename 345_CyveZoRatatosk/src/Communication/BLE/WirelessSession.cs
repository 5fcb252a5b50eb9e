/*
 * Runs wireless detection of fitting network nodes and connects to a chosen BLE device, leaving
 * platform specifics such as scan controller, host resolver, token provider and authenticator to
 * subclasses. A detection run builds a fresh publisher, node processor and advertisement node
 * processor per scan. Processed advertisements are handed to the node processor, and published
 * nodes land in a shared bag and raise FittingNetworkNodeDiscovered. Connecting runs connect
 * retries, MTU negotiation, an MTU check, then optional authentication, bonding and LoLA setup,
 * disconnecting again if any step throws. StopScan detaches and disposes everything a scan
 * created, so each StartScanAsync should be paired with it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.Container;
using CyveZo.Ratatosk.Communication.Advertisement.CooldownService;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using CyveZo.Ratatosk.Communication.WirelessSession;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.BLE
{
    /// <summary>
    /// Subclasses supply the abstract factory and event-wiring members; the base class holds the
    /// detection pipeline and the connection sequence that use them.
    /// </summary>
    public abstract class WirelessSession : IWirelessSession
    {
        // GATT ATT header size needed when negotiating MTU size.
        internal const int AttHeaderSize = 3;
        /// <summary>
        /// Guards additions to the published-node bag in OnAdvertisementNodePublished.
        /// </summary>
        private readonly object _lockAdvertisement = new object();

        /// <summary>
        /// A count of one lets only one BleConnectNode_Connect attempt on this session talk to a
        /// device at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreConnection = new SemaphoreSlim(1, 1);
        private IScanController _scanController;
        /// <summary>
        /// Nodes published during the current scan; emptied by ClearNodeList at the start of each
        /// DetectAsync and StartScanAsync.
        /// </summary>
        private readonly ConcurrentBag<FittingNetworkNode> _fittingNetworkNodes = new ConcurrentBag<FittingNetworkNode>();
        public IReadOnlyCollection<FittingNetworkNode> FittingNetworkNodes => _fittingNetworkNodes;
        /// <summary>
        /// Both are replaced on every StartScanAsync, so they always belong to the latest scan.
        /// </summary>
        private NodeProcessor _nodeProcessor;
        private NodePublisher _nodePublisher;
        /// <summary>
        /// Shared by the discovery handler and the final return in DetectAsync so the filtered list
        /// is not read while a handler adds to it.
        /// </summary>
        private readonly object _nodePredicateLock = new object();
        /// <summary>
        /// Created lazily on the first authentication and then reused for later connections.
        /// </summary>
        private IFittingAuthenticator _fittingAuthenticator;

        protected readonly ILogger Logger;

        /// <summary>
        /// Logging goes through an NLog logger named "WirelessSession", wrapped to fit the ILogger
        /// interface.
        /// </summary>
        protected WirelessSession()
        {
            Logger = new CyveZo.Ratatosk.Communication.Authentication.NLogWrapper(NLog.LogManager.GetLogger("WirelessSession"));
        }

        protected IAdvertisementNodeProcessor AdvertisementNodeProcessor;
        public event EventHandler<FittingNetworkNodeDiscoveredEventArgs> FittingNetworkNodeDiscovered;
        public event EventHandler<FatalConnectAndReadErrorEventArgs> OnFatalDetectionError;

        /// <summary>
        /// Same as the cancellable overload, but the full duration always elapses.
        /// </summary>
        public Task<IReadOnlyList<FittingNetworkNode>> DetectAsync(WirelessSessionDetectionOptions options)
        {
            return DetectAsync(options, CancellationToken.None);
        }

        /// <summary>
        /// Scans for options.Duration and returns the discovered nodes that pass
        /// options.NodePredicate; cancellation only shortens the wait, and the scan is stopped in
        /// every case.
        /// </summary>
        public virtual async Task<IReadOnlyList<FittingNetworkNode>> DetectAsync(WirelessSessionDetectionOptions options, CancellationToken cancellationToken)
        {
            ClearNodeList();

            var filteredNodes = new List<FittingNetworkNode>();

            // Runs for each published node, possibly on other threads because the event is raised
            // asynchronously.
            void NodeDiscovered(object sender, FittingNetworkNodeDiscoveredEventArgs e)
            {
                lock (_nodePredicateLock)
                {
                    // A null predicate lets every node through.
                    if (options.NodePredicate?.Invoke(e.FittingNetworkNode) ?? true)
                    {
                        filteredNodes.Add(e.FittingNetworkNode);
                    }
                }
            }

            try
            {
                try
                {
                    // Subscribed before the scan starts so that no node published early is missed.
                    FittingNetworkNodeDiscovered += NodeDiscovered;

                    await StartScanAsync(new DiscoverStartOptions(options.Duration))
                        .ConfigureAwait(false);

                    // Detection time is measured here; if the token is cancelled the delay ends
                    // early and the nodes found so far are still returned.
                    await Task.Delay(options.Duration, cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
                {
                    Logger.Debug("Detection cancelled");
                }
            }
            finally
            {
                // Unsubscribing before StopScan keeps nodes published after the deadline out of
                // the returned list.
                FittingNetworkNodeDiscovered -= NodeDiscovered;
                await StopScan()
                    .ConfigureAwait(false);
            }

            lock (_nodePredicateLock)
            {
                return filteredNodes;
            }
        }

        /// <summary>
        /// Both pause and resume are no-ops returning a completed task when no scan is running.
        /// </summary>
        public Task PauseDetectAsync()
        {
            return _scanController?.SuspendScan() ?? Task.CompletedTask;
        }
        
        public Task ResumeDetectAsync()
        {
            return _scanController?.RequestResumeScan() ?? Task.CompletedTask;
        }

        public virtual Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice)
        {
            return ConnectAsync(bleDevice, new WirelessSessionConnectionOptions(), CancellationToken.None);
        }

        /// <summary>
        /// Any failure after the device reached Connected disconnects it before the original
        /// exception is rethrown, so a half-set-up link is not left open.
        /// </summary>
        public virtual async Task<WirelessConnectionResult> ConnectAsync(IBleDevice bleDevice, WirelessSessionConnectionOptions options, CancellationToken cancellationToken)
        {
            try
            {
                return await ConnectInner(bleDevice, options).ConfigureAwait(false);
            }
            catch
            {
                if (bleDevice.State == DeviceState.Connected)
                {
                    await bleDevice.Disconnect().ConfigureAwait(false);
                }

                throw;
            }
        }

        /// <summary>
        /// Performs the connection sequence; a device already connected is returned as is, with an
        /// empty result and no authentication, bonding or LoLA steps.
        /// </summary>
        private async Task<WirelessConnectionResult> ConnectInner(IBleDevice bleDevice, WirelessSessionConnectionOptions options)
        {
            switch (bleDevice.State)
            {
                // A connect already in progress cannot be joined, so this throws rather than
                // starting a second one.
                case DeviceState.Connecting:
                    throw new ConnectionFailedException(ConnectFailedReason.CannotConnect,
                        $"Device state is invalid for this operation. State=${bleDevice.State}");
                case DeviceState.Connected:
                    if (Logger.IsWarnEnabled)
                        Logger.Warn($"Ignore the already connected node: {bleDevice}");
                    return new WirelessConnectionResult();
            }

            // Up to three MTU negotiation attempts, each preceded by its own connect call.
            await ConnectAndNegotiateMtu(bleDevice, options, 3).ConfigureAwait(false);

            // WriteValue for LoLA attributes will fail if the MTU is too small.
            if (bleDevice.MtuSize < 5)
            {
                throw new ConnectionFailedException(ConnectFailedReason.InvalidMtuSize,
                    $"Connection is terminated as the negotiated MTU is not valid: {bleDevice.MtuSize}, should be at least {5}");
            }

            return await PostConnectSteps(bleDevice, options).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs authentication, bonding and LoLA in that order; each step is optional and any
        /// failure surfaces as a WirelessSessionException.
        /// </summary>
        protected internal async Task<WirelessConnectionResult> PostConnectSteps(IBleDevice bleDevice, WirelessSessionConnectionOptions options)
        {
            IGNAuthenticationResult authenticationResult = null;
            // AuthenticateAsync throws on failure, so a null result here means authentication was
            // not requested.
            if (options.Authenticate)
            {
                authenticationResult = await AuthenticateAsync(bleDevice).ConfigureAwait(false);
            }

            IDeviceIdentity identity = null;
            // Bonding is skipped for a device that is already bonded, leaving Identity null in the
            // result.
            if (options.PerformBonding && !bleDevice.IsBonded)
            {
                try
                {
                    identity = await BondWithDevice(bleDevice)
                        .ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    throw new WirelessSessionException(WirelessSessionConnectionFailureType.Bonding, "Bonding failed", e);
                }
            }

            ILolaServiceClient lolaServiceClient = null;
            // The second clause requires an authentication result exactly when authentication was
            // requested; without authentication, a NullTransformer sends and receives data
            // unchanged.
            if (options.EnableLoLA && (authenticationResult != null) == options.Authenticate)
            {
                try
                {
                    lolaServiceClient = EnableLoLA(bleDevice, authenticationResult?.MessageTransformer ?? new NullTransformer());
                }
                catch (Exception e)
                {
                    throw new WirelessSessionException(WirelessSessionConnectionFailureType.LoLA, "LoLA failed", e);
                }
            }

            return new WirelessConnectionResult
            {
                AuthenticationResult = authenticationResult, LolaServiceClient = lolaServiceClient, Identity = identity, BleDevice = bleDevice
            };
        }

        /// <summary>
        /// Makes up to nine bonding attempts; the loop counts 8 down to 0 and only the failure at 0
        /// is rethrown, earlier ones are swallowed.
        /// </summary>
        private static async Task<IDeviceIdentity> BondWithDevice(IBleDevice bleDevice)
        {
            IDeviceIdentity identity = null;
            // Example: if the first three attempts fail and the fourth succeeds, the counter runs
            // 8, 7, 6, 5 and the break at 5 returns the identity.
            for (var bondingRetries = 8; bondingRetries >= 0; bondingRetries--)
            {
                try
                {
                    identity = await bleDevice.PerformBonding(null)
                        .ConfigureAwait(false);
                    break;
                }
                catch
                {
                    if (bondingRetries == 0)
                    {
                        throw;
                    }
                }
            }

            return identity;
        }
        
        /// <summary>
        /// Each pass connects first, then negotiates the MTU if requested; a failed negotiation
        /// goes back to the connect step.
        /// </summary>
        private async Task ConnectAndNegotiateMtu(IBleDevice bleDevice, WirelessSessionConnectionOptions options, int negotiateMtuRetries)
        {
            do
            {
                await BleConnectNode_Connect(bleDevice, options.NumberOfRetries)
                    .ConfigureAwait(false);

                if (options.NegotiateMtuSize)
                {
                    try
                    {
                        await bleDevice.NegotiateMtu()
                            .ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        Logger.Warn($"NegotiateMTU failed. Retries left: {negotiateMtuRetries - 1}");
                        // With 3 allowed tries: the first failure leaves 2, the second 1, and the
                        // third reaches 0 and rethrows the negotiation exception.
                        if (--negotiateMtuRetries <= 0)
                        {
                            throw;
                        }

                        // In a do-while(true) this jumps back to the connect call rather than
                        // leaving the loop.
                        continue;
                    }
                }

                break;
            } while (true);
        }

        /// <summary>
        /// Wraps the message transformer as the connection encryptor, so every LoLA read and write
        /// passes through it.
        /// </summary>
        protected ILolaServiceClient EnableLoLA(IBleDevice bleDevice, IGNMessageTransformer messageTransformer)
        {
            var encryptor = new Encryptor(messageTransformer);
            var lola = new LolaServiceClient.LolaServiceClient(bleDevice, encryptor, Logger);

            // Initialization runs synchronously, so failures here surface inside PostConnectSteps'
            // catch as a LoLA failure.
            lola.Initialize();

            return lola;
        }

        /// <summary>
        /// numberOfRetries is the total attempt count: with 3 there are attempts 1, 2 and 3,
        /// sleeping 100 ms before the second and third; with 0 or 1 exactly one attempt is made.
        /// </summary>
        private async Task BleConnectNode_Connect(IBleDevice bleDevice, int numberOfRetries)
        {
            var retry = 0;
            bool isDone;
            do
            {
                retry++;
                isDone = false;

                // No delay before the first attempt.
                if (retry > 1)
                {
                    var sleepTime = TimeSpan.FromMilliseconds(100);
                    Logger.Warn($"Connection retry {retry - 1} / {numberOfRetries} .. Sleeping {sleepTime.TotalMilliseconds} ms");
                    Thread.Sleep(sleepTime);
                }

                if (Logger.IsTraceEnabled)
                    Logger.Trace($"Node {bleDevice} connecting to the normal mode for the {retry} attempt");

                // The 15-second limit covers both waiting for the semaphore and the device
                // connect.
                using (var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    try
                    {
                        var cancellationToken = tokenSource.Token;
                        // Serializes connects so concurrent ConnectAsync calls on this session do
                        // not overlap at the BLE layer.
                        await _semaphoreConnection.WaitAsync(cancellationToken).ConfigureAwait(false);

                        // A connect exception is stored here and rethrown by the await below,
                        // where the outer catch logs it at trace level and lets the loop retry.
                        var connectionCompleted = new TaskCompletionSource<bool>();
                        try
                        {
                            await bleDevice.Connect(cancellationToken).ConfigureAwait(false);
                            connectionCompleted.TrySetResult(true);
                        }
                        catch (Exception e)
                        {
                            connectionCompleted.TrySetException(e);
                        }

                        await connectionCompleted.Task.ConfigureAwait(false);
                        isDone = true;
                    }
                    catch (Exception e)
                    {
                        var message = $"Failed to establish BLE connection for bleDevice: {bleDevice} - retry {retry} {e.Message}";
                        if (Logger.IsTraceEnabled)
                            Logger.Trace(message);
                    }
                    finally
                    {
                        _semaphoreConnection.Release();
                    }
                }
            } while (!isDone && retry < numberOfRetries);

            // Every attempt has failed, so the last failure becomes a ConnectionFailedException
            // with reason FailedAfterRetry.
            if (!isDone)
            {
                var message = $"Failed to establish BLE connection for bleDevice: {bleDevice} after all retries ({numberOfRetries})";
                if (Logger.IsErrorEnabled)
                    Logger.Error(message);

                throw new ConnectionFailedException(ConnectFailedReason.FailedAfterRetry, message);
            }
        }

        /// <summary>
        /// Drains the bag item by item, since ConcurrentBag has no clear call.
        /// </summary>
        private void ClearNodeList()
        {
            while (_fittingNetworkNodes.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Builds the detection pipeline for one scan, wires its events and resumes scanning;
        /// StopScan undoes this.
        /// </summary>
        internal virtual async Task StartScanAsync(DiscoverStartOptions discoverStartOptions)
        {
            ClearNodeList();

            // The node processor is built around this publisher, so processed nodes are published
            // under the given mode and rules.
            _nodePublisher = new NodePublisher(discoverStartOptions.NodePublishingMode, discoverStartOptions.NodePublishingRules, Logger);
            _nodeProcessor = new NodeProcessor(_nodePublisher, Logger);

            var primeNodes = discoverStartOptions.PrimedNodes.ToArray();

            _scanController = CreateScanController(discoverStartOptions);

            var nodeProcessorConfig = CreateNodeProcessorConfiguration();

            IHostDeviceResolver hostDeviceResolver;
            // All returns true for an empty array, so with no primed nodes the resolver gets an
            // empty list, while a single primed node lacking an identity makes it null.
            if (primeNodes.All(e => e.DeviceIdentity != null))
            {
                var prioritizedDevices = primeNodes
                    .Select(primeNode => primeNode.DeviceIdentity.BleDeviceIdentityBlob);

                hostDeviceResolver = CreateHostDeviceResolver(prioritizedDevices.ToArray());
            }
            else
            {
                hostDeviceResolver = CreateHostDeviceResolver(null);
            }

            // Without the Ble flag no advertisement processor is created, so
            // nothing reaches the node publisher and no nodes are reported.
            if (discoverStartOptions.DetectionProtocols.HasFlag(Protocols.Ble))
            {
                // Registered in the container so the advertisement processor strategies read
                // fitting data through the same reader.
                var rawFittingReader = new HardwareHiRawFittingDataReader();

                var fittingDataReader = new FittingDataReader(rawFittingReader, 
                    CreateConnectionTokenProvider(discoverStartOptions),
                    true);

                // The connect-and-read strategy receives the same configuration object, so the two
                // settings assigned below are visible to it.
                var container = new AdvertisementNodeContainer()
                    .With<IFittingDataReader>(fittingDataReader)
                    .With(hostDeviceResolver)
                    .With<IAdvertisementLegacyNodeStrategy>(host => new StandardLegacyStrategy(host))
                    .With<IAdvertisementConnectAndReadNodeStrategy>(host => new StandardConnectAndReadStrategy(host, _scanController, fittingDataReader,
                        nodeProcessorConfig));

                // Set after the container is built but before the processor is constructed from
                // this configuration.
                nodeProcessorConfig.NegotiateMTUForConnectAndRead = true;
                nodeProcessorConfig.DetectionDeviceType = discoverStartOptions.DetectionDeviceType;

                Logger.Trace($"[CpdWirelessSession] Detection using config: {nodeProcessorConfig}");

                AdvertisementNodeProcessor =
                    new AdvertisementNodeProcessor(container, nodeProcessorConfig);

                // Events flow: processed node, then node processor, then publisher, then
                // OnAdvertisementNodePublished, then FittingNetworkNodeDiscovered.
                AdvertisementNodeProcessor.NodeProcessed += AdvertisementNodeCreatedEvent;
                AdvertisementNodeProcessor.FatalConnectAndReadError += AdvertisementNodeProcessorOnFatalConnectAndReadError;
                _nodePublisher.OnPublishNode += OnAdvertisementNodePublished;

                // The processor starts before scan events are subscribed and before the scan
                // resumes.
                AdvertisementNodeProcessor.Start();
            }

            // Called whatever protocols are set, so subclasses can handle non-BLE protocols even
            // when no advertisement processor exists.
            SubscribeToScanEvents(discoverStartOptions.DetectionProtocols);

            Logger.Trace($"Starting {discoverStartOptions.DetectionProtocols}");

            try
            {
                // A failure to start scanning is reported through the fatal-error path and then
                // rethrown; the caller's finally in DetectAsync still runs StopScan.
                await _scanController.RequestResumeScan().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                FatalConnectAndReadErrorEvent(this, new FatalConnectAndReadErrorEventArgs(e, null, null));
                throw;
            }
        }

        protected abstract void SubscribeToScanEvents(Protocols detectionProtocols);
        protected abstract void UnsubscribeFromScanEvents();
        protected abstract IScanController CreateScanController(DiscoverStartOptions discoverStartOptions);
        internal abstract IHostDeviceResolver CreateHostDeviceResolver(IReadOnlyList<byte[]> irkList);
        internal abstract IConnectionTokenProvider CreateConnectionTokenProvider(DiscoverStartOptions discoverStartOptions);

        /// <summary>
        /// Fields are read into locals and nulled before stopping, so Pause/Resume and later
        /// StopScan calls see no active scan; errors while stopping are logged, not thrown.
        /// </summary>
        internal async Task StopScan()
        {
            UnsubscribeFromScanEvents();

            if (_nodePublisher != null)
            {
                _nodePublisher.OnPublishNode -= OnAdvertisementNodePublished;
            }
            var advertisementNodeProcessor = AdvertisementNodeProcessor;
            AdvertisementNodeProcessor = null;

            var scanController = _scanController;

            _scanController = null;

            if (advertisementNodeProcessor != null)
            {
                StopNodeProcessor(advertisementNodeProcessor);
            }

            if (scanController != null)
            {
                await StopScanController(scanController).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The controller is disposed even if suspending it throws.
        /// </summary>
        private async Task StopScanController(IScanController scanController)
        {
            try
            {
                await scanController.SuspendScan()
                    .ConfigureAwait(false);

                Logger.Trace("Scan is stopped");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in StopScan");
            }
            finally
            {
                scanController.Dispose();
            }
        }

        /// <summary>
        /// Handlers are removed before Stop so that nothing processed during shutdown reaches the
        /// node processor or fatal path.
        /// </summary>
        private void StopNodeProcessor(IAdvertisementNodeProcessor advertisementNodeProcessor)
        {
            try
            {
                advertisementNodeProcessor.NodeProcessed -= AdvertisementNodeCreatedEvent;
                advertisementNodeProcessor.FatalConnectAndReadError -= AdvertisementNodeProcessorOnFatalConnectAndReadError;
                advertisementNodeProcessor.Stop();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in StopScan");
            }
            finally
            {
                advertisementNodeProcessor.Dispose();
            }
        }

        /// <summary>
        /// Turns the advertisement-layer error into the session-level event args, with serial
        /// number and device id null when the error carries no node.
        /// </summary>
        private void AdvertisementNodeProcessorOnFatalConnectAndReadError(object sender, Advertisement.FatalConnectAndReadErrorEventArgs args)
        {
            if (Logger.IsErrorEnabled)
            {
                Logger.Error(args.Exception, "Fatal error event from Connect and Read received: " + args.Exception.Message);
            }

            FatalConnectAndReadErrorEvent(sender, new FatalConnectAndReadErrorEventArgs(args.Exception, args.Node?.SerialNumber, args.Node?.DeviceId?.ToString()));
        }

        /// <summary>
        /// Passes each processed advertisement node to the current scan's node processor.
        /// </summary>
        private void AdvertisementNodeCreatedEvent(object sender, NodeProcessedEventArgs e)
        {
            _nodeProcessor.ProcessNode(e.Node);
        }

        /// <summary>
        /// Uses the static sequence cooldown and reads the per-read wait from configuration,
        /// defaulting to 300 ms when the setting is absent.
        /// </summary>
        internal static NodeProcessorConfiguration CreateNodeProcessorConfiguration()
        {
            return new NodeProcessorConfiguration
            {
                CooldownServiceType = CooldownServiceType.StaticSequence,

                WaitTimeForEachFittingDataReadMs = RatatoskConfiguration.TryGetSetting(
                    "CyveZo.Ratatosk.Communication",
                    "WaitTimeForEachFittingDataReadMs",
                    (ushort)300)
            };
        }

        /// <summary>
        /// Records the node for FittingNetworkNodes, then raises the discovery event through the
        /// async helper so slow handlers do not block publishing.
        /// </summary>
        private void OnAdvertisementNodePublished(object sender, NodePublishEventArgs e)
        {
            lock (_lockAdvertisement)
            {
                _fittingNetworkNodes.Add(e.Node);
            }

            EventHelpers.AsyncInvokeHandlers(Logger, this, nameof(FittingNetworkNodeDiscovered), FittingNetworkNodeDiscovered, new FittingNetworkNodeDiscoveredEventArgs(e.Node));
        }

        /// <summary>
        /// Lets subclasses raise OnFatalDetectionError from their FatalConnectAndReadErrorEvent
        /// implementation.
        /// </summary>
        protected void InvokeOnFatalConnectAndReadErrorEvent(FatalConnectAndReadErrorEventArgs args)
        {
            OnFatalDetectionError?.Invoke(this, args);
        }

        protected abstract void FatalConnectAndReadErrorEvent(object sender, FatalConnectAndReadErrorEventArgs args);

        /// <summary>
        /// Authenticates a node, retrying once when the first result fails and asks for a new
        /// token; any final failure throws.
        /// </summary>
        private async Task<IGNAuthenticationResult> AuthenticateAsync(FittingNetworkNode node)
        {
            // Reuses the authenticator across calls; it is disposed with the session.
            _fittingAuthenticator = _fittingAuthenticator ?? CreateFittingAuthenticator();

            var authenticationConfig = FittingAuthenticationConfig.CreateFromConfig();
            authenticationConfig.EnableMicMonitor = !authenticationConfig.DisableMic;
            var authenticationResult = await _fittingAuthenticator.Authenticate(node, authenticationConfig).ConfigureAwait(false);
            // Only one extra attempt is made; a second failure falls through to the exception
            // below regardless of RetryGetNewToken.
            if (!authenticationResult.IsSuccess && authenticationResult.RetryGetNewToken)
            {
                authenticationResult = await _fittingAuthenticator.Authenticate(node, authenticationConfig).ConfigureAwait(false);
            }

            if (!authenticationResult.IsSuccess)
            {
                throw new WirelessSessionException(WirelessSessionConnectionFailureType.Authentication, "Authentication failed");
            }

            return authenticationResult;
        }

        protected abstract IFittingAuthenticator CreateFittingAuthenticator();

        /// <summary>
        /// Wraps the BLE device in a normal-mode node so it can go through the node-based
        /// authentication path.
        /// </summary>
        public virtual Task<IGNAuthenticationResult> AuthenticateAsync(IBleDevice device)
        {
            var node = new FittingNetworkNode
            {
                Mode = FittingNetworkNodeMode.Normal,
                Address = new BleNodeIdentifier(device)
            };

            return AuthenticateAsync(node);
        }

        /// <summary>
        /// Passes messages through unchanged and reports MIC as disabled, which gives LoLA a
        /// zero-byte encryption header.
        /// </summary>
        private sealed class NullTransformer : IGNMessageTransformer
        {
            public void Dispose()
            {
            }

            public bool IsMicDisabled => true;

            public byte[] TransformOutgoingMessage(byte[] data)
            {
                return data;
            }

            public byte[] TransformIncomingMessage(byte[] data)
            {
                return data;
            }
        }

        /// <summary>
        /// Adapts a message transformer to the connection encryptor interface; the characteristic
        /// UUID is not used, so every attribute is transformed the same way.
        /// </summary>
        private sealed class Encryptor : IConnectionEncryptor
        {
            private readonly IGNMessageTransformer _messageTransformer;

            public Encryptor(IGNMessageTransformer messageTransformer)
            {
                _messageTransformer = messageTransformer;
            }

            public byte[] Encrypt(Uuid uuid, byte[] data)
            {
                return _messageTransformer.TransformOutgoingMessage(data);
            }

            public byte[] Decrypt(Uuid uuid, byte[] data)
            {
                return _messageTransformer.TransformIncomingMessage(data);
            }

            /// <summary>
            /// Four extra bytes per message when MIC is active, otherwise none.
            /// </summary>
            public int EncryptionHeaderSize => !_messageTransformer.IsMicDisabled ? 4 : 0;
        }

        /// <summary>
        /// Clearing the events drops subscriber references before the scan controller,
        /// authenticator and advertisement processor are disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FittingNetworkNodeDiscovered = null;
                OnFatalDetectionError = null;
                _scanController?.Dispose();
                _fittingAuthenticator?.Dispose();
                AdvertisementNodeProcessor?.Dispose();
            }
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer call is suppressed since all cleanup happens
        /// here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
