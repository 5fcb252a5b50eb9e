/*
 * Takes each scanned BLE device with its advertisement data and decides its fate: publish it as an
 * accessory, republish a node remembered from an earlier scan, or hand it to one of two node
 * strategies. For every advertisement, Process records per-address state in _knownNodes, tries
 * accessory parsing when accessories are enabled, then filters hearing-instrument candidates by
 * permanent bad states and the host resolver. Start must run before Process. It resolves the
 * resolver and both strategies from the container and copies the remembered nodes into a working
 * set that Process drains entry by entry. Strategies call back through the
 * IAdvertisementProcessorHost members to publish nodes, raise fatal errors and build nodes. Each
 * publish stamps a per-address update counter and fires every NodeProcessed handler on its own
 * task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.CooldownService;
using CyveZo.Ratatosk.Communication.Advertisement.Container;
using CyveZo.Ratatosk.Communication.Advertisement.Extensions;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement
{
    /// <summary>
    /// The IAdvertisementProcessorHost members are implemented explicitly, so they are reached only
    /// through that interface; Process calls them by casting this, and Start passes this instance
    /// to the container when resolving each strategy.
    /// </summary>
    internal class AdvertisementNodeProcessor : IAdvertisementNodeProcessor, IDisposable, IAdvertisementProcessorHost
    {
        #region Fields

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        /// <summary>
        /// Process returns false for a device in either state before any resolving or parsing is
        /// done. NotAPrimeCandidate is set in Process when the resolver finds no identity for the
        /// device.
        /// </summary>
        private static readonly HashSet<NodeState> PermanentBadNodesStates = new HashSet<NodeState>
        {
            NodeState.NotAPrimeCandidate,
            NodeState.CompleteConnectAndReadFailure
        };

        /// <summary>
        /// Read-only seed of nodes from an earlier scan, keyed by device id; it stays empty unless
        /// the three-argument constructor gets a list. Start copies it, so every Start begins from
        /// the full seed.
        /// </summary>
        private readonly IReadOnlyDictionary<Guid, AdvertisementNode> _previouslyReadNodesMaster = new Dictionary<Guid, AdvertisementNode>();
        private readonly ICooldownService _cooldownService;
        /// <summary>
        /// Working copy drained by PublishDeviceIfKnownFromPreviousScansIfThereAreChanges: an entry
        /// is removed on the device's first advertisement after Start, whether or not it matches,
        /// so each remembered node is compared once per Start.
        /// </summary>
        private ConcurrentDictionary<Guid, AdvertisementNode> _previouslyReadNodes;
        /// <summary>
        /// Per-address NodeInfo that persists across advertisements, holding state, identity and
        /// any accessory node. It is emptied only by Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, NodeInfo> _knownNodes = new ConcurrentDictionary<Guid, NodeInfo>();
        /// <summary>
        /// Count of publishes per address: the first publish for an address gets 0 and each later
        /// one adds 1. Start clears it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, int> _nodeUpdateCounters;
        private readonly AdvertisementNodeContainer _container;
        private readonly NodeProcessorConfiguration _nodeProcessorConfiguration;
        private IHostDeviceResolver _hostDeviceResolver;
        private IAdvertisementLegacyNodeStrategy _advertisementNodeLegacyStrategy;
        private IAdvertisementConnectAndReadNodeStrategy _advertisementNodeConnectAndReadStrategy;
        /// <summary>
        /// Lets Stop run its body at most once.
        /// </summary>
        private bool _stopped;
        private bool _started;
        /// <summary>
        /// Addresses already warned about for listing the accessory UUID without service data.
        /// HashSet.Add returns false for a repeat, which suppresses the warning.
        /// </summary>
        private readonly HashSet<Guid> _badAccessoriesSeen = new HashSet<Guid>();
        /// <summary>
        /// Guards the swap of _previouslyReadNodes in Start, and the remove-compare-update step
        /// that writes the NodeInfo, so the two don't interleave.
        /// </summary>
        private readonly object _previouslyReadAdvertisementNodesLock = new object();
        private bool _disposed;

        /// <summary>
        /// Cancelled by Stop. Its token goes to the Task.Run calls in PublishNode, so handler tasks
        /// that have not started when Stop runs are not executed.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

        #endregion

        #region Ctor

        /// <summary>
        /// Validates the configuration and checks that the container can resolve the resolver, both
        /// strategies and the fitting data reader, but creates none of them; Start does that. A
        /// None detection type is rejected because Process would then return false for every
        /// device.
        /// </summary>
        public AdvertisementNodeProcessor(AdvertisementNodeContainer advertisementNodeContainer, NodeProcessorConfiguration nodeProcessorConfiguration)
        {
            if (nodeProcessorConfiguration == null)
                throw new ArgumentNullException(nameof(nodeProcessorConfiguration));

            if (Logger.IsInfoEnabled) Logger.Info(
                $"{nameof(NodeProcessorConfiguration)} used for {nameof(AdvertisementNodeProcessor)}: {nodeProcessorConfiguration}");
            
            if (nodeProcessorConfiguration.DetectionDeviceType == DetectionDeviceType.None)
                throw new ArgumentException("DetectionDeviceType cannot be None", nameof(nodeProcessorConfiguration));

            _nodeProcessorConfiguration = nodeProcessorConfiguration;
            _nodeUpdateCounters = new ConcurrentDictionary<Guid, int>();

            // An unknown cooldown type throws NotSupportedException here, before the container
            // argument is even null-checked.
            _cooldownService = CreateCooldownService(nodeProcessorConfiguration);
            _container = advertisementNodeContainer ?? throw new ArgumentNullException(nameof(advertisementNodeContainer));

            if (!_container.Contains<IHostDeviceResolver>())
                throw new AdvertisementContainerException("Container is missing resolvable type", nameof(IHostDeviceResolver));

            if (!_container.Contains<IAdvertisementLegacyNodeStrategy>())
                throw new AdvertisementContainerException("Container is missing resolvable type", nameof(IAdvertisementLegacyNodeStrategy));

            if (!_container.Contains<IAdvertisementConnectAndReadNodeStrategy>())
                throw new AdvertisementContainerException("Container is missing resolvable type", nameof(IAdvertisementConnectAndReadNodeStrategy));

            if (!_container.Contains<IFittingDataReader>())
                throw new AdvertisementContainerException("Container is missing resolvable type", nameof(IFittingDataReader));
        }

        /// <summary>
        /// Seeds the remembered nodes; a null list leaves the seed empty. ToDictionary keys each
        /// node by BleDevice.DeviceId and would throw on a repeated key, so duplicates are rejected
        /// first with a clearer message.
        /// </summary>
        public AdvertisementNodeProcessor(AdvertisementNodeContainer advertisementNodeContainer,
                                          NodeProcessorConfiguration nodeProcessorConfiguration,
                                          IReadOnlyList<AdvertisementNode> previouslyReadAdvertisementNodes)
            : this(advertisementNodeContainer, nodeProcessorConfiguration)
        {
            if (previouslyReadAdvertisementNodes != null)
            {
                if (previouslyReadAdvertisementNodes.ContainsDuplicates())
                    throw new ArgumentException("Should not contain duplicate nodes", nameof(previouslyReadAdvertisementNodes));

                _previouslyReadNodesMaster = previouslyReadAdvertisementNodes.ToDictionary(device => device.BleDevice.DeviceId, device => device);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Token that Stop cancels; PublishNode hands it to each handler task.
        /// </summary>
        public CancellationToken CancellationToken => CancellationTokenSource.SafeGetToken();
        public NodeProcessorConfiguration NodeProcessorConfig => _nodeProcessorConfiguration;

        public event EventHandler<NodeProcessedEventArgs> NodeProcessed;
        public event EventHandler<FatalConnectAndReadErrorEventArgs> FatalConnectAndReadError;

        /// <summary>
        /// A second call only logs a warning. Counters are cleared so update numbering restarts at
        /// 0. The resolver and both strategies are resolved with this processor, the fitting data
        /// reader is initialized, and then the strategies are started. _started is set last, so if
        /// any resolve throws, Process keeps rejecting calls.
        /// </summary>
        public void Start()
        {
            CheckNotDisposed();

            if (_started)
            {
                Logger.Warn($"Start called but already started. Ignoring!");
                return;
            }

            Logger.Info($"{nameof(Start)}() called");

            _nodeUpdateCounters.Clear();
            _hostDeviceResolver = _container.GetInstanceOrThrow<IHostDeviceResolver>(this);

            // The working set is rebuilt under the same lock that
            // PublishDeviceIfKnownFromPreviousScansIfThereAreChanges holds, so a swap cannot land
            // between its remove and its compare.
            lock (_previouslyReadAdvertisementNodesLock)
            {
                _previouslyReadNodes = new ConcurrentDictionary<Guid, AdvertisementNode>(_previouslyReadNodesMaster);
            }

            _advertisementNodeLegacyStrategy = _container.GetInstanceOrThrow<IAdvertisementLegacyNodeStrategy>(this);
            _advertisementNodeConnectAndReadStrategy = _container.GetInstanceOrThrow<IAdvertisementConnectAndReadNodeStrategy>(this);

            _container.GetInstanceOrThrow<IFittingDataReader>(this).Initialize();

            _advertisementNodeLegacyStrategy.Start();
            _advertisementNodeConnectAndReadStrategy.Start();

            _started = true;
        }

        /// <summary>
        /// Also called from Dispose. The null-conditional calls cover Stop before Start, when
        /// neither strategy has been resolved yet.
        /// </summary>
        public void Stop()
        {
            Logger.Debug($"{nameof(AdvertisementNodeProcessor)} {nameof(Stop)}()");

            if (_stopped || _disposed) return;

            _stopped = true;
            CancellationTokenSource.SafeCancel(false);

            _advertisementNodeLegacyStrategy?.Stop();
            _advertisementNodeConnectAndReadStrategy?.Stop();
        }

        /// <summary>
        /// Returns true when the device was consumed as an accessory or republished from a previous
        /// scan; otherwise it returns the chosen strategy's result, and false for every filtered
        /// case. The accessory check runs before the hearing-instrument flag test. For example,
        /// with DetectionDeviceType set to Accessory only, a device that is not an accessory falls
        /// out at the flag test.
        /// </summary>
        public bool Process(IBleDevice device, IAdStore adStore)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (adStore == null) throw new ArgumentNullException(nameof(adStore));

            // A disposed processor quietly returns false instead of throwing, unlike the
            // not-started case.
            if (_disposed) return false;
            if (!_started) throw new InvalidOperationException($"{nameof(Start)} must be called before {nameof(Process)}");

            Logger.Trace($"{nameof(Process)} ADDR:{device.DeviceId}");

            // For a known address, AddOrUpdate keeps the existing NodeInfo with its state and
            // swaps in only the latest device object. The new NodeInfo is used only for a
            // first-seen address.
            var node = _knownNodes.AddOrUpdate(device.DeviceId, 
                // AddValue
                new NodeInfo(NodeState.Discovered, device, null, _cooldownService), 
                // UpdateValueFunc
                (_, existingNode) => {
                    existingNode.BleDevice = device;
                    return existingNode;
                });

            if (DetectionDeviceType.HasFlag(DetectionDeviceType.Accessory))
            {
                Logger.Trace($"Detected as an accessory:{device.DeviceId}");

                // True ends processing. False lets the device go on to hearing-instrument
                // handling, but only when that flag is also set.
                if (HandleAccessory(node, adStore))
                    return true;
            }
            
            // If we don't want to detect hearing instruments, ignore here:
            if (!DetectionDeviceType.HasFlag(DetectionDeviceType.HearingInstrument))
            {
                Logger.Trace($"Not detected as a HI so ignoring ADDR:{device.DeviceId}");
                return false;
            }

            if (PermanentBadNodesStates.Contains(node.State))
            {
                Logger.Trace($"Device has been processed and ended a bad end-state: {node.State} - ADDR:{device.DeviceId}");
                return false;
            }

            // TryToResolve device as a valid prime candidate
            // If we are NOT using predefined devices from MyControl, then skip this check
            AdvertisementNode primedNode = null;
            // When the resolver cannot resolve devices, this filter is skipped and every device
            // goes straight to advertisement parsing.
            if (ShouldResolveDevices)
            {
                primedNode = ((IAdvertisementProcessorHost)this).TryToResolveAsPrimedDevice(device);
                // An unresolved device is marked NotAPrimeCandidate, so its later advertisements
                // stop at the bad-state check above.
                if (primedNode == null)
                {
                    Logger.Trace($"The DeviceIdentity is not in the Prime Device Identities, ADDR:{device.DeviceId}");
                    node.State = NodeState.NotAPrimeCandidate;
                    return false;
                }

                // Only the resolved identity is kept; the temporary node from the resolver is
                // discarded.
                node.DeviceIdentity = primedNode.DeviceIdentity;
            }

            // TryCreateBleAdvertisementResult
            if (!BleAdvertisementResultFactory.TryCreate(device, adStore, out var bleAdvertisementResult))
            {
                // The advertisement could not be turned into a result. The node's state is left as
                // it was, so the next advertisement from this address is tried again.
                Logger.Trace($"Received report from a non-CyveZo device, ADDR:{device.DeviceId}");
                return false;
            }

            // A remembered node with unchanged signals is published without running any strategy.
            if (PublishDeviceIfKnownFromPreviousScansIfThereAreChanges(device, bleAdvertisementResult, node))
                return true;

            // Checked again after the work above, so a processor disposed in the meantime does not
            // call into its disposed strategies.
            if (_disposed) return false;
            Logger.Trace($"Processing advertisement, Device:{device.DeviceId}");

            // Only a flag equal to true selects the connect-and-read strategy; every other value
            // goes to the legacy strategy.
            return bleAdvertisementResult.ConnectAndReadFlag == true
                ? _advertisementNodeConnectAndReadStrategy.ProcessNode(node, bleAdvertisementResult)
                : _advertisementNodeLegacyStrategy.ProcessNode(node, bleAdvertisementResult);
        }

        #endregion

        #region Private

        private bool ShouldResolveDevices => _hostDeviceResolver.CanResolveDevices;
        private DetectionDeviceType DetectionDeviceType => _nodeProcessorConfiguration.DetectionDeviceType;

        /// <summary>
        /// True means handled, stop processing. A node already known as a hearing instrument
        /// returns false so it can continue. A node already known as an accessory returns true
        /// every time without reparsing or republishing, so this path publishes an accessory once
        /// per address. Otherwise the first service data entry for the accessory UUID is parsed; on
        /// success the node is published and marked ProcessingCompletedSuccessfully.
        /// </summary>
        private bool HandleAccessory(NodeInfo node, IAdStore adStore)
        {
            if (node.AdvertisementNode?.DeviceType == DeviceType.HearingInstrument)
            {
                // If detected as a HI, dont try to detect as accessory again
                return false;
            }
            if (node.AdvertisementNode?.DeviceType == DeviceType.Accessory)
            {
                // If detected as an accessory, dont try to detect as HI
                return true;
            }

            // If target is BLE Accessory, do accessory parsing
            var serviceData = adStore.GetServiceData(BleAccessoryCharacteristic.AccessoryServiceUuid).FirstOrDefault();
            // Only the first service data entry for the accessory UUID is considered.
            if (serviceData != null)
            {
                var accessoryNode = CreateAdvertisementNodeForAccessory(node.BleDevice, adStore, serviceData.Data.ToArray());

                // The node is set here, so we can determine whether we need to detect this device as hearing instrument
                if (accessoryNode == null) return false;
                // A failed parse leaves AdvertisementNode null, so the next advertisement from
                // this address is parsed again.
                node.AdvertisementNode = accessoryNode;

                ((IAdvertisementProcessorHost)this).PublishNode(node.AdvertisementNode);

                Logger.Trace($"BLE Accessory found: {node.AdvertisementNode.SerialNumber} / {node.BleDevice.DeviceId}");
                node.State = NodeState.ProcessingCompletedSuccessfully;
                return true;
            }

            // Double-check to ensure that we haven't missed an accessory.
            // Note: This check can return a lot of false positive, depending on how much crap is in the air. Therefore, we only inform about those 
            // once per address.
            if (adStore.GetServiceUuids().Contains(BleAccessoryCharacteristic.AccessoryServiceUuid)
                && _badAccessoriesSeen.Add(node.BleDevice.DeviceId))
            {
                // Logged once per address, since _badAccessoriesSeen.Add succeeds only the first
                // time.
                Logger.Warn("BLE Accessory seen but without ServiceData. ADDR: " + GetAddress(node.BleDevice));
            }

            return false;
        }

        /// <summary>
        /// Returns null when the parser throws or the parsed data has no DeviceInformation. The
        /// local function turns any parser exception into a logged warning, so one malformed
        /// advertisement does not escape into Process.
        /// </summary>
        private static AdvertisementNode CreateAdvertisementNodeForAccessory(IBleDevice bleDevice, IAdStore adStore, byte[] accessoryData)
        {
            BleAccessoryServiceData ParseBleAccessoryServiceData(IBleDevice device, byte[] data)
            {
                try
                {
                    return new BleAccessoryServiceDataParser().Parse(GetAddress(device), data);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"BLE Accessory parsing error: {ex.Message}. Skipping! ADDR: " + GetAddress(device));
                    return null;
                }
            }

            var bleServiceData = ParseBleAccessoryServiceData(bleDevice, accessoryData);
            if (bleServiceData == null) return null;

            if (bleServiceData.DeviceInformation == null)
            {
                Logger.Warn("Detected BLE Accessory does not have DeviceIdentification. Skipping! ADDR: " + GetAddress(bleDevice));
                return null;
            }

            // Discoverability is inverted into IsNotDiscoverable. RSSI comes from the device, and
            // serial, identifier, brand, firmware version and battery come from the parsed
            // DeviceInformation.
            var accessoryNode = new AdvertisementNode(DeviceType.Accessory)
            {
                BleDevice = bleDevice,
                CompleteLocalName = adStore.CompleteLocalName,
                ShortenedLocalName = adStore.ShortenedLocalName,
                IsNotDiscoverable = !adStore.IsDiscoverable,
                
                RSSI = bleDevice.Rssi,

                SerialNumber = bleServiceData.DeviceInformation.SerialNumber,
                BleIdentifier = bleServiceData.DeviceInformation.BleIdentifier,
                BrandInfo = bleServiceData.DeviceInformation.Brand,
                ConfigurationVersion = bleServiceData.DeviceInformation.FirmwareVersion,
                BatteryLevel = bleServiceData.DeviceInformation.BatteryLevel
            };

            // The display name is derived from the identifier, the brand and the firmware version
            // taken from the parsed data.
            accessoryNode.DeviceName = BleIdentifierHelpers.GetDeviceNameFromBleIdentifier(Logger,
                accessoryNode.BleIdentifier.Value,
                accessoryNode.BrandInfo.Value,
                accessoryNode.ConfigurationVersion);

            return accessoryNode;
        }

        /// <summary>
        /// Returns true only when the device is in the working set and both ChangeBitSignal and
        /// discoverability equal the remembered values. In that case the NodeInfo is marked as
        /// having done connect-and-read and receives the remembered node. For example, with stored
        /// ChangeBitSignal 3 and not discoverable, an advertisement with 3 and not discoverable is
        /// republished; one with 4 is logged, removed and left to a strategy.
        /// </summary>
        private bool PublishDeviceIfKnownFromPreviousScansIfThereAreChanges(IBleDevice device, BleAdvertisementResult bleAdvertisementResult, NodeInfo nodeInfo)
        {
            var publishDevice = false;
            AdvertisementNode node;

            lock (_previouslyReadAdvertisementNodesLock)
            {
                if (!_previouslyReadNodes.TryRemove(device.DeviceId, out node))
                    return false;

                if (node.ChangeBitSignal == bleAdvertisementResult.ChangeBitSignal
                    && node.IsNotDiscoverable == bleAdvertisementResult.IsNotBleDiscoverable)
                {
                    publishDevice = true;
                    nodeInfo.HaveDoneConnectAndRead = true;
                    nodeInfo.SetAdvertisementResult(bleAdvertisementResult);
                    nodeInfo.AdvertisementNode = node;
                }
                else
                {
                    Logger.Trace($"There are changes for node {device.DeviceId} (ChangeBitSignal: {bleAdvertisementResult.ChangeBitSignal}, " +
                                 $"IsNotBleDiscoverable: {bleAdvertisementResult.IsNotBleDiscoverable})");
                }
            }

            // The node is updated outside the lock. Its entry has already been removed from the
            // working set, so no later Process call can reach it through that set.
            if (publishDevice)
            {
                // Device has been detected before (stored in _previouslyReadNodes), and nothing has changed:
                // Publish it and skip connecting!
                node.BleDevice = device;
                node.ChangeBitSignal = bleAdvertisementResult.ChangeBitSignal;
                node.IsNotDiscoverable = bleAdvertisementResult.IsNotBleDiscoverable;
                node.PushToDetectCounter = bleAdvertisementResult.PushToDetectCounter;
                // Marked as ConnectAndReadData even though no connection was made for this
                // advertisement; the data comes from the remembered node.
                node.NodeDataType = NodeDataType.ConnectAndReadData;
                node.LastProcessed = DateTime.Now;
                ((IAdvertisementProcessorHost)this).PublishNode(node);

                Logger.Trace($"Received advertisement from a device that was known from a previous detect and published the already known node. " +
                             $"ADDR:{device.DeviceId}");
                return true;
            }

            Logger.Trace($"Node {device.DeviceId} not published");
            return false;
        }

        /// <summary>
        /// Subscriber exceptions are logged and swallowed, so a failing handler does not propagate
        /// back into the caller that reported the error.
        /// </summary>
        void IAdvertisementProcessorHost.InvokeFatalConnectAndReadError(FatalConnectAndReadErrorEventArgs args)
        {
            try
            {
                FatalConnectAndReadError?.Invoke(this, args);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception occured invoking user 'FatalConnectAndReadError' event: " + e.Message);
            }
        }

        /// <summary>
        /// Assigns the next per-address counter under a lock, then runs each subscribed handler on
        /// its own task with the processor's token. For one address, the first publish gets
        /// UpdateCounter 0, the second 1 and the third 2, until Start clears the counters. Handlers
        /// run concurrently and in no fixed order, relative to each other and to the caller. Each
        /// gets its own event args wrapping the same node object.
        /// </summary>
        void IAdvertisementProcessorHost.PublishNode(AdvertisementNode node)
        {
            var invocationHandlers = default(IEnumerable<EventHandler<NodeProcessedEventArgs>>);

            lock (_nodeUpdateCounters)
            {
                if (node == null) throw new InvalidOperationException("PublishNode called with null node!");
                if (node.BleDevice == null) throw new InvalidOperationException("PublishNode called with null BleDevice node!");
                var counter = _nodeUpdateCounters.AddOrUpdate(node.BleDevice.DeviceId,
                    guid => 0,
                    (guid, i) => i + 1);
                // A node object published a second time already carries a nonzero counter; this is
                // warned about, and the counter is overwritten anyway.
                if (node.UpdateCounter != 0) Logger.Warn($"Node {node.BleDevice.DeviceId} already has a counter!");
                node.UpdateCounter = counter;
            }

            // GetInvocationList snapshots the subscribers, so handlers added or removed after this
            // line do not affect this publish. After Dispose clears the event, this is null and
            // the method returns once the counter is set.
            invocationHandlers = NodeProcessed?.GetInvocationList().Cast<EventHandler<NodeProcessedEventArgs>>();
            if (invocationHandlers == null) return;

            foreach (var receiver in invocationHandlers)
            {
                // A task whose token is already cancelled before it starts is never run, so
                // handlers queued around Stop may be skipped.
                Task.Run(() => {
                    try
                    {
                        receiver.Invoke(this, new NodeProcessedEventArgs(node));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Exception occured invoking user 'NodeProcessed' event: " + ex.Message);
                    }
                }, CancellationToken);
            }
        }

        /// <summary>
        /// Wraps ToAdvertisementNode so that any conversion failure becomes a logged warning and a
        /// null result; minimal is passed through unchanged.
        /// </summary>
        AdvertisementNode IAdvertisementProcessorHost.TryCreateAdvertisementNode(BleAdvertisementResult advertisement, bool minimal)
        {
            try
            {
                var node = advertisement.ToAdvertisementNode(minimal);
                var serial = node.SerialNumber ?? "unknown";
                var addr = node.BleDevice != null ? node.BleDevice.DeviceId.ToString() : "n/a";
                Logger.Trace($"{nameof(AdvertisementNode)} created for device S/N:{serial} ADDR:{addr} ({advertisement.BleDevice.Name})  (minimal: {minimal})");

                return node;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Failed to create a {nameof(AdvertisementNode)} from the report ({advertisement.BleDevice.Name}): {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Returns a hearing-instrument node holding only the device and its resolved identity. It
        /// returns null when the resolver cannot resolve devices or finds no identity for this one.
        /// </summary>
        AdvertisementNode IAdvertisementProcessorHost.TryToResolveAsPrimedDevice(IBleDevice device)
        {
            if (!_hostDeviceResolver.CanResolveDevices)
                return null;

            var identity = _hostDeviceResolver.ResolveDeviceIdentity(device, true);
            if (identity == null)
                return null;
            
            var target = new AdvertisementNode(DeviceType.HearingInstrument)
            {
                BleDevice = device,
                DeviceIdentity = identity
            };

            Logger.Trace($"Device({device.DeviceId}) found and resolved using primed device identities");
            return target;
        }

        /// <summary>
        /// A null configuration or a null CooldownServiceType falls back to StaticSequence, built
        /// from 2, 4, 8, 16, 32 and 64 seconds. Any other value is logged and throws
        /// NotSupportedException out of the constructor.
        /// </summary>
        private static ICooldownService CreateCooldownService(NodeProcessorConfiguration nodeProcessorConfiguration)
        {
            // default: CooldownServiceType.StaticSequence
            var cooldownServiceType = nodeProcessorConfiguration?.CooldownServiceType ?? CooldownServiceType.StaticSequence;

            switch (cooldownServiceType)
            {
                case CooldownServiceType.StaticSequence:
                    return CooldownServiceStaticSequence.FromSeconds(2, 4, 8, 16, 32, 64);

                case CooldownServiceType.PowersOfTwo:
                    return new CooldownServicePowersOfTwo(Logger);
            }

            var message = $"The configured CooldownServiceType is not supported: {cooldownServiceType}";
            Logger.Error(message);
            throw new NotSupportedException(message);
        }

        /// <summary>
        /// The device id's string form, used as the address in logs and passed to the accessory
        /// parser.
        /// </summary>
        private static string GetAddress(IBleDevice bleDevice) => bleDevice.DeviceId.ToString();
        #endregion

        #region Dispose

        /// <summary>
        /// Only Start calls this; Process returns false when disposed instead of throwing.
        /// </summary>
        private void CheckNotDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(StandardConnectAndReadStrategy));
        }

        /// <summary>
        /// Runs its body once. It stops the processor, which cancels the token, then disposes both
        /// strategies, drops every event subscriber and all known-node state, and disposes the
        /// token source. _disposed is set last because Stop returns early once _disposed is true,
        /// so setting it earlier would skip the stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                Logger.Debug($"{nameof(AdvertisementNodeProcessor)} {nameof(Dispose)}");

                Stop();

                _advertisementNodeLegacyStrategy?.Dispose();
                _advertisementNodeConnectAndReadStrategy?.Dispose();

                NodeProcessed = null;
                FatalConnectAndReadError = null;

                _knownNodes.Clear();
                CancellationTokenSource?.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// Standard dispose pattern. Finalization is suppressed because the class declares no
        /// finalizer work beyond Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
