/*
 * Builds and owns a Bluetooth Low Energy stack around one device by registering its components in
 * a SimpleIoC container. The constructor attaches the device under a random owner id and stores
 * the options, or defaults when none are given. It then registers ready-made instances and
 * implementation types, and the public properties resolve each component from the container on
 * every read. Start, effective once, hands the HCI layer and L2CAP signalling to the controller
 * and connection factories and starts signalling. Dispose marks the shared state as closing,
 * removes all controllers and detaches the device. It drops the device registration when the
 * caller keeps ownership, then disposes the container.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.AFH;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.GATT.Server;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Manager;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.HCI.Manager.LoadBalancer;
using CyveZo.Nibelung.HCI.Manager.LoadBalancer.Allocators;
using CyveZo.Nibelung.HCI.Manager.PackageReader;
using CyveZo.Nibelung.L2CAP;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.SMP;
using IControllerFactory = CyveZo.Nibelung.Communication.Base.IControllerFactory;
using IConnectionFactory = CyveZo.Nibelung.Communication.Base.IConnectionFactory;
using SimpleIoC = CyveZo.Nibelung.Communication.IoC.SimpleIoC;
using CyveZo.Nibelung.Communication.IoC;

namespace CyveZo.Nibelung
{
    public class NibelungAbstractFactory : INibelungAbstractFactory, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Timeout given to the RemovedConnectionCache instance that is handed to the data load
        /// balancer.
        /// </summary>
        private static readonly TimeSpan RemovedConnectionCacheTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// When false, Dispose removes the device registration before the container is disposed.
        /// </summary>
        private readonly bool _disposeDevice;
        /// <summary>
        /// Set at the start of Start, so later calls skip the wiring.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// Owner id passed to Attach in the constructor and to Detach in Dispose.
        /// </summary>
        private readonly string _deviceOwnerId;
        /// <summary>
        /// Shared state registered in the container; Dispose sets ClosingDown on it before anything
        /// else is torn down.
        /// </summary>
        private readonly INibelungState _nibelungState;
        private bool _disposed;
        private readonly long _objectId;

        public IContainer Container { get; }

        public NibelungOptions Options { get; protected set; }

        /// <summary>
        /// These properties store nothing and call Container.Get on every read; being virtual, a
        /// subclass can override what they return.
        /// </summary>
        public virtual Core.Device.IDevice Device => Container.Get<Core.Device.IDevice>();

        public virtual IBleHostController Controller => Container.Get<IBleHostController>();

        public virtual ISecurityManager SecurityManager => Container.Get<ISecurityManager>();

        public virtual IL2CapSignalling L2CapSignalling => Container.Get<IL2CapSignalling>();

        public virtual IGapLayer GapLayer => Container.Get<IGapLayer>();

        public virtual IHciLayer HciLayer => Container.Get<IHciLayer>();

        public virtual IAttLayer AttLayer => Container.Get<IAttLayer>();

        public virtual CyveZo.Nibelung.Communication.Base.L2CAP.IL2CapLayer L2CapLayer => Container.Get<CyveZo.Nibelung.Communication.Base.L2CAP.IL2CapLayer>();

        public virtual IAdaptiveFrequencyHoppingManager AdaptiveFrequencyHoppingManager => Container.Get<IAdaptiveFrequencyHoppingManager>();

        public Communication.Base.IConnectionList ConnectionList => Container.Get<Communication.Base.IConnectionList>();

        public Core.IPerfCounterHelper PerfCounterHelper => Container.Get<Core.IPerfCounterHelper>();

        public NoahLink.IAirLinkBusManager AirLinkBusManager => Container.Get<NoahLink.IAirLinkBusManager>();

        public virtual IEventManager EventManager => Container.Get<IEventManager>();

        public virtual IGattServer GattServer => Container.Get<IGattServer>();

        /// <summary>
        /// Protected, so instances come from the static Create overloads. A null device throws
        /// before the object id, counter, owner id or container are set up.
        /// </summary>
        protected NibelungAbstractFactory(Core.Device.IDevice device, bool disposeDevice, NibelungOptions options)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            _objectId = GlobalObjectId.GetObjectId(this);
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "NibelungAbstractFactory() : 0x{0:X4}", _objectId);

            NibelungGlobalCounters.Factory.Create += 1;

            Logger.Debug("Instantiating {0}() begin", typeof(NibelungAbstractFactory).Name);
            // Random.Next gives a non-negative int, so the id looks like NibelungFactory_12345.
            _deviceOwnerId = "NibelungFactory_" + new Random().Next();

            Logger.Debug("Setting Device Owner Id: {0}", _deviceOwnerId);
            device.Attach(_deviceOwnerId);

            _disposeDevice = disposeDevice;
            Container = new SimpleIoC();

            // A null argument yields default options; otherwise the Clone() result is stored
            // rather than the caller's instance, and that object is what gets dumped and
            // registered.
            options = options == null ? new NibelungOptions() : options.Clone();

            Options = options;

            _nibelungState = new NibelungState();

            DumpOptions(Options);

            // Runs after Options is assigned because StandardRegistrations reads
            // Options.UseAsynchronousIo and registers Options itself.
            StandardRegistrations(device);

            Logger.Debug("Instantiating {0}() end", GetType().Name);
        }

        public virtual bool StartPerformanceCounters()
        {
            // Returns whatever LoadGlobalCounters reports, using the helper registered in
            // StandardRegistrations.
            return PerfCounterHelper.LoadGlobalCounters();
        }

        /// <summary>
        /// Registers ready-made instances first, then implementation types, with each boolean
        /// handed to the container as given. RegisterTypes maps one implementation to several
        /// service types; for example, ConnectionList serves both IConnectionList and
        /// IConnectionListUpdater.
        /// </summary>
        private void StandardRegistrations(Core.Device.IDevice device)
        {
            Container.RegisterInstance(device);
            Container.RegisterInstance(Options);
            Container.RegisterInstance(_nibelungState);

            // The wrapper is chosen once, here; changing UseAsynchronousIo afterwards does not
            // replace the registered instance.
            var deviceIoWrapper = Options.UseAsynchronousIo ? (IDeviceIoWrapper)new AsyncDeviceIoWrapper() : new SynchronousDeviceIoWrapper();

            Container.RegisterInstance(deviceIoWrapper);

            // The protocol is built directly over the device and registered as an instance,
            // whereas AirLink is registered as a type below.
            var airLinkProtocol = new AirLinkProtocol(device);

            //Create, then register the type
            Container.RegisterInstance((IAirLinkProtocol)airLinkProtocol);

            //Register the implementation
            Container.RegisterType<NoahLink.IAirLink, NoahLink.AirLink>(true);

            // The factory registers itself, with false as the second argument, unlike the other
            // RegisterInstance calls, which pass none.
            Container.RegisterInstance((INibelungAbstractFactory)this, false);
            Container.RegisterInstance((IPerfCounterHelper)new PerfCounterHelper());
            // The bus manager is built with the device path as read at construction.
            Container.RegisterInstance((IAirLinkBusManager)new AirLinkBusManager(device.DevicePath));

            Container.RegisterType<ScanReportMerger>(true);
            Container.RegisterType<ICommandManager, CommandManager>(true);
            Container.RegisterTypes<ConnectionList>(true, typeof(IConnectionList), typeof(IConnectionListUpdater));
            Container.RegisterType<Communication.Base.IConnectionKeySizeProvider, ConnectionKeySizeProvider>(true);
            Container.RegisterType<IGattServer, GattServer>(true);
            Container.RegisterInstance((IBlePackageReader)new BlePackageReader());

            Container.RegisterType<IAdaptiveFrequencyHoppingAlgorithm, DefaultAdaptiveFrequencyHoppingAlgorithm>(true);
            Container.RegisterType<IAdaptiveFrequencyHoppingManager, AdaptiveFrequencyHoppingManager>(true);
            Container.RegisterType<ISecurityManager, SecurityManager>(true);
            Container.RegisterType<IDynamicChannelDispatcher, DynamicChannelDispatcher>(true);
            Container.RegisterType<IIssuedCommandManager, IssuedCommandManager>(true);
            Container.RegisterType<IEventManager, EventManager>(true);
            Container.RegisterType<Communication.Base.L2CAP.IWaitForL2CapResponseFactory, Communication.Base.L2CAP.WaitForL2CapResponseFactory>(true);
            Container.RegisterType<IAttLayer, AttLayer>(true);
            Container.RegisterType<IHciLayer, HciLayer>(true);
            Container.RegisterType<IGapLayer, GapLayer>(true);
            Container.RegisterType<ICommunicationManager, CommunicationManager>(true);
            Container.RegisterType<ICommunicator, Communicator>(true);
            Container.RegisterType<IBleHostController, BleHostController>(true);
            Container.RegisterType<IL2CapSignalling, L2CapSignalling>(true);
            Container.RegisterType<IRemovedConnectionCache, RemovedConnectionCache>(true);
            Container.RegisterType<IL2CapSignallingResponseQueue, L2CapSignallingResponseQueue>(false);

            // IRemovedConnectionCache was already registered as a type above; this instance, built
            // with the two-second timeout, is registered as well and is the object passed directly
            // to DataLoadBalancer.
            var aclInactiveConnectionCache = new RemovedConnectionCache(RemovedConnectionCacheTimeout);
            Container.RegisterInstance<IRemovedConnectionCache>(aclInactiveConnectionCache);

            Container.RegisterInstance<IDataLoadBalancer>(
                new DataLoadBalancer(new DefaultAllocator(), aclInactiveConnectionCache, 9));

            Container.RegisterTypes<HciEvents>(true, typeof(IHciEvents), typeof(HciEvents), typeof(IHciEventSender));
            Container.RegisterTypes<L2CapLayer>(true, typeof(Communication.Base.L2CAP.IL2CapLayer), typeof(Communication.Base.L2CAP.IL2CapReceiver));
            Container.RegisterType<IControllerFactory, ControllerFactory>(true);
            Container.RegisterType<IConnectionFactory, ConnectionFactory>(true);
        }

        /// <summary>
        /// Writes nothing unless debug logging is on. The two warnings mark the bypass and no-ACL
        /// modes that BleHostController.ConnectAndInitialize also checks.
        /// </summary>
        private static void DumpOptions(NibelungOptions options)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("\r\nNibelung Options:\r\n===============================================\r\n" + options);

                if (options.AreFeaturesEnabled(FeatureFlags.BypassStandardSetup))
                {
                    Logger.Debug("\r\n  WARNING : Starting up in Bypass-Standard-Setup mode! AirLink and HCI Layer will not be initialized but it still usable!\r\n");
                }

                if (options.AreFeaturesEnabled(FeatureFlags.NoAclData))
                {
                    Logger.Debug("\r\n  WARNING : Starting up in No-Data mode! HCI ACL data will not be available!\r\n");
                }
            }
        }

        public virtual void Start()
        {
            // _started is set before the wiring, so a second call returns at once even if the
            // first one threw partway.
            if (!_started)
            {
                _started = true;
                Logger.Debug("Start {0}() begin", GetType().Name);

                // For any other registered implementation, the 'as' cast yields null and the
                // null-conditional calls skip the setters, while L2CAP signalling is still started
                // below.
                var controllerFactory = Container.Get<IControllerFactory>() as ControllerFactory;

                controllerFactory?.SetHciLayer(HciLayer);
                controllerFactory?.SetL2Cap(L2CapSignalling);

                var connectionFactory = Container.Get<IConnectionFactory>() as ConnectionFactory;

                connectionFactory?.SetHciLayer(HciLayer);

                Container.Get<IL2CapSignalling>().Start();
                Logger.Debug("Start {0}() completed", GetType().Name);
            }
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public static INibelungAbstractFactory Create(Core.Device.IDevice device, bool disposeDevice)
        {
            // Null options here become defaults in the constructor.
            return Create(device, disposeDevice, null);
        }

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public static INibelungAbstractFactory Create(Core.Device.IDevice device, bool disposeDevice, NibelungOptions options)
        {
            return new NibelungAbstractFactory(device, disposeDevice, options);
        }

        /// <summary>
        /// Rejects null, then registers the strategy under IBufferAllocationStrategy, the static
        /// type of the argument.
        /// </summary>
        public void SetBufferAllocationStrategy(IBufferAllocationStrategy bufferAllocationStrategy)
        {
            if (bufferAllocationStrategy == null)
            {
                throw new ArgumentNullException(nameof(bufferAllocationStrategy));
            }

            Logger.Debug("Overriding Load Balancer Allocation Strategy with {0}", bufferAllocationStrategy.GetType());

            Container.RegisterInstance(bufferAllocationStrategy);
        }

        /// <summary>
        /// Runs once, on the disposing path only. ClosingDown is set first and the indication
        /// handler cleared; controllers are removed and the device detached while the container
        /// still holds them, and only then is the container disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;

                ApiLoggingHelpers.LogLifetimeApiCall(Logger, "NibelungAbstractFactory Dispose() : 0x{0:X4}", _objectId);

                NibelungGlobalCounters.Factory.Close += 1;

                _nibelungState.ClosingDown = true;

                // AttLayer is resolved from the container, so this must run before
                // Container.Dispose.
                AttLayer.DefaultIndicationHandler = null;

                Logger.Debug("Disposing Container content");
                Container.Get<IControllerFactory>().RemoveAll();
                // The null-conditional skips Detach when no device is resolved.
                Container.Get<Core.Device.IDevice>()?.Detach(_deviceOwnerId);

                if (!_disposeDevice)
                {
                    // When the caller keeps ownership of the device, its registration is removed
                    // so the device is no longer in the container when that is disposed.
                    Container.RemoveRegistration<Core.Device.IDevice>(false);
                }

                Logger.Debug("Disposing Container object");
                Container.Dispose();
                Logger.Debug("=== Nibelung Closed Down ===");
            }
        }

        public void Dispose()
        {
            // No finalizer is declared, so cleanup happens only through this call.
            Dispose(true);
        }
    }
}
