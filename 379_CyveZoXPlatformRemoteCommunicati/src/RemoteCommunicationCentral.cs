/*
 * Wires together the central side of a remote channel. The constructor builds one router over the
 * channel, then an event dispatcher, a protocol version provider and a command manager that all
 * share that router. It also subscribes to peripheral-initialized events. StartAsync resets the
 * router, and the BLE manager if one exists. InitializeAsync initializes the router and agrees on
 * a protocol version, which then updates the capabilities object. GetByType hands out lazily
 * created BLE and remote-logging helpers built on the shared command manager and dispatcher, or
 * passes the shared pieces to a caller's factory.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Central.Ble;
using CyveZo.XPlatform.RemoteCommunication.Central.Master;
using CyveZo.XPlatform.RemoteCommunication.Central.System;
using CyveZo.XPlatform.RemoteCommunication.Central.System.RemoteLogging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.RemoteLogging;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    internal class RemoteCommunicationCentral : IRemoteCommunicationCentral, IDisposable
    {
        /// <summary>
        /// Internal rather than private, so it is visible within the assembly; it is the same
        /// instance given to the helpers that GetByType creates.
        /// </summary>
        internal readonly ICommandManager _commandManager;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly ILoggerFactory _loggerFactory;
        private BleManager _bleManager;
        private IRemoteLoggingRedirector _remoteLoggingRedirector;
        private readonly ILogger _logger;
        private readonly IProtocolVersionProvider _protocolVersionProvider;
        /// <summary>
        /// Zero means no version has been agreed yet, and GetProtocolVersion negotiates only while
        /// it is zero; after a nonzero result, later InitializeAsync calls keep that value.
        /// </summary>
        private int _agreedProtocolVersion = 0;
        /// <summary>
        /// Static, so negotiation is serialized across every instance in the process, not just
        /// within this one.
        /// </summary>
        private static readonly SemaphoreSlim ProtocolAgreementSemaphore = new SemaphoreSlim(1, 1);
        private readonly ICentralSettings _settings;

        private readonly RemoteCommunicationCapabilities _remoteCommunicationCapabilities;


        /// <summary>
        /// Assigned once in the constructor; StartAsync and InitializeAsync cast it to
        /// RemoteChannelCentralRouter, so assigning any other implementation makes those casts
        /// throw InvalidCastException.
        /// </summary>
        public IRemoteChannelCentralRouter CentralRouter;
        private IRemoteChannel _channel;

        public RemoteCommunicationCentral(
            IRemoteChannel channel,
            ILoggerFactory loggerFactory = default(ILoggerFactory),
            IRemoteCommunicationSerializer serializer = default(IRemoteCommunicationSerializer),
            ICentralSettings settings = default(ICentralSettings)
        )
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));

            _loggerFactory = loggerFactory ?? new NullLoggerFactory();

            serializer = serializer ?? new RemoteCommunicationJsonSerializer();

            if (settings == null)
            {
                settings = new DefaultCentralSettings();
            }

            _logger = _loggerFactory.CreateLogger("RemoteCommunicationCentral");

            _logger.Debug("RemoteCommunicationCentral created");
            _logger.Debug($"Running with Central settings\r\n\t: {serializer}");

            // Indentation is set on the serializer before the router receives it.
            serializer.FormatIndented = settings.SerializerFormatIndented;

            _settings = settings;

            _remoteCommunicationCapabilities = new RemoteCommunicationCapabilities();

            CentralRouter = new RemoteChannelCentralRouter(channel, serializer, settings, _loggerFactory);

            _channel = channel;

            _eventDispatcher = new EventDispatcher(CentralRouter, _loggerFactory);

            _protocolVersionProvider = new ProtocolVersionProvider(CentralRouter, loggerFactory);

            _commandManager = new CommandManager(CentralRouter, _loggerFactory, settings);

            // The handler restarts the system when a peripheral reports it initialized while the
            // router is Live.
            _eventDispatcher.RegisterSystemEventListener<PeripheralInitializedEvent>(OnPeripheralInitializedEvent);
        }

        /// <summary>
        /// Resets in three steps with the BLE reset between the two router calls: the router begins
        /// its reset, the BLE manager resets (only if GetByType already created it), then the
        /// router ends its reset.
        /// </summary>
        public async Task StartAsync()
        {
            _logger.Debug($"StartAsync() called.");

            await ((RemoteChannelCentralRouter)CentralRouter).BeginResetAsync().ConfigureAwait(false);
            if (_bleManager != null) await _bleManager.ResetAsync().ConfigureAwait(false);
            await ((RemoteChannelCentralRouter)CentralRouter).EndResetAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Initializes the router, then negotiates the protocol version with the timeout from
        /// settings, and only then feeds the agreed version into the capabilities object, so
        /// capabilities reflect it after this completes.
        /// </summary>
        public async Task InitializeAsync()
        {
            _logger.Debug($"InitializeAsync() called.");
            await ((RemoteChannelCentralRouter)this.CentralRouter).InitializeAsync().ConfigureAwait(false);

            await GetProtocolVersion(_settings.GetProtocolVersionSendCommandTimeout).ConfigureAwait(false);
            _remoteCommunicationCapabilities.Update(_agreedProtocolVersion);
            
        }

        /// <summary>
        /// Resolves one of three services by exact type match. The BLE manager and logging
        /// redirector are created on first request and reused afterwards, while the capabilities
        /// object exists from construction. Any other T throws NotSupportedException.
        /// </summary>
        public T GetByType<T>() where T : class
        {
            if (typeof(T) == typeof(IBleManager))
            {
                if (_bleManager == null)
                {
                    _bleManager = new BleManager(_commandManager, _eventDispatcher, _loggerFactory);
                }
                return _bleManager as T;
            }

            if (typeof(T) == typeof(IRemoteLoggingRedirector))
            {
                if (_remoteLoggingRedirector == null)
                {
                    _remoteLoggingRedirector = new RemoteLoggingRedirector(_commandManager, _loggerFactory, _eventDispatcher);
                }

                return _remoteLoggingRedirector as T;
            }

            if (typeof(T) == typeof(IRemoteCommunicationCapabilities))
            {
                return _remoteCommunicationCapabilities as T;
            }

            throw new NotSupportedException($"Type {typeof(T)} cannot be resolved");
        }

        /// <summary>
        /// Builds a caller-defined helper from the shared router, command manager and event
        /// dispatcher; nothing is cached, so every call runs the factory again.
        /// </summary>
        public T GetByType<T>(Func<IRemoteChannelCentralRouter, ICommandManager, IDispatcher, T> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return factory(CentralRouter, _commandManager, _eventDispatcher);
        }

        /// <summary>
        /// Same as the overload above, but also passes the channel given to the constructor.
        /// </summary>
        public T GetByType<T>(Func<IRemoteChannelCentralRouter, ICommandManager, IRemoteChannel, IDispatcher, T> factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            return factory(CentralRouter, _commandManager, _channel, _eventDispatcher);
        }

        /// <summary>
        /// In Live state the central resets itself via StartAsync. During Stopped, Starting or
        /// Initializing the event is only traced. Any other state is logged as an error, and the
        /// event is otherwise dropped.
        /// </summary>
        private async Task OnPeripheralInitializedEvent(object sender, PeripheralInitializedEvent args)
        {
            _logger.Debug("Peripheral Initialized. Identification=" + args.Identification);

            switch (CentralRouter.State)
            {
                case Domain.System.RemoteCommunicationSystemState.Live:
                    _logger.Debug("System is running. Resetting system.");
                    await StartAsync().ConfigureAwait(false);
                    break;
                case Domain.System.RemoteCommunicationSystemState.Stopped:
                case Domain.System.RemoteCommunicationSystemState.Starting:
                case Domain.System.RemoteCommunicationSystemState.Initializing:
                    if (_logger.IsTraceEnabled)
                    {
                        _logger.Trace($"Ignoring Peripheral Initialized event - State={CentralRouter.State}");
                    }
                    break;
                default:
                    _logger.Error($"Unhandled PeripheralInitializedEvent. Unable to handle event while in state={CentralRouter.State}");
                    break;
            }
        }

        #region IDisposable

        /// <summary>
        /// Unregisters the peripheral listener before disposing the router, then disposes the BLE
        /// manager and redirector only if they were created; with disposing false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eventDispatcher?.UnregisterSystemEventListener<PeripheralInitializedEvent>();
                CentralRouter.Dispose();
                _bleManager?.Dispose();

                _remoteLoggingRedirector?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region GetProtocolVersion
        /// <summary>
        /// Reads the central's supported versions, asks the peripheral for its range within the
        /// timeout, and stores the outcome. If the peripheral call throws, the finally block still
        /// releases the semaphore and the version stays zero, so a later call tries again.
        /// </summary>
        private async Task GetProtocolVersion(TimeSpan timeout)
        {
            await ProtocolAgreementSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_agreedProtocolVersion == 0)
                {
                    var centralVersion = this._protocolVersionProvider.CentralSupportedProtocolVersions;

                    var hub = await _protocolVersionProvider.GetPeripheralSupportedProtocolVersions(timeout).ConfigureAwait(false);

                    // Expecting peripheral to either return one supported protocol - then this protocol is used
                    // Or return an invalid version (0, 0) - then the legacy protocol version is used

                    if (hub.MinimumVersion == 0 && hub.MaximumVersion == 0)
                    {
                        // The fixed value 9 is stored instead of resolving a range; because it is
                        // nonzero, it also stops any further negotiation.
                        _agreedProtocolVersion = 9;
                        _logger.Warn("Peripheral did not provide a SupportedProtocolVersion");
                    }
                    else
                    {
                        // Whatever the provider returns from the central list and the peripheral
                        // range is stored as is; a zero result would let the next call negotiate
                        // again.
                        _agreedProtocolVersion = this._protocolVersionProvider.ResolveHighestSupportProtocolVersion(centralVersion, hub);
                    }
                }
            }
            finally
            {
                ProtocolAgreementSemaphore.Release();
            }
        }
        #endregion

        public void WriteAppDomain()
        {
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName);
        }
    }
}
