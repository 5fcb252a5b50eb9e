/*
 * Represents one service on a remote BLE device and discovers its characteristics and included
 * services on demand. Discovery sends a command through the command manager, routed through
 * BleDeviceCommandExecutor via Execute. Successful results are cached in two lists, and each list
 * has its own lock. Later calls are answered from these caches once a full discovery has
 * succeeded. Children are created with this service's device, command manager, dispatcher and
 * logger factory. Dispose tears down the whole tree of included services and characteristics.
 * Equality is by service uuid plus device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    /// <summary>
    /// Interface for working with a remote Service.
    /// </summary>
    internal class BleService : IBleService, IDisposable, IEquatable<BleService>
    {
        private readonly ICommandManager _commandManager;
        private readonly IDispatcher _eventDispatcher;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// Cache of characteristic objects, appended to only by UpdateCharacteristics; every read
        /// and write of it goes through _discoverCharacteristicsLock.
        /// </summary>
        private readonly List<BleCharacteristic> _characteristics;
        private readonly List<BleService> _includedServices;
        private readonly object _discoverCharacteristicsLock;
        private readonly object _discoverIncludedServicesLock;
        /// <summary>
        /// Becomes true only after a successful discovery called with no uuids; from then on
        /// DiscoverCharacteristics answers purely from the cache.
        /// </summary>
        private bool _fullDiscoverDone;
        /// <summary>
        /// Set inside _discoverIncludedServicesLock by UpdateIncludedServices, so the included
        /// services list is filled at most once.
        /// </summary>
        private bool _includedServicesDiscovered;
        private bool _disposed;
        private readonly ApiLogger _apiLogger;

        /// <summary>
        /// The service id
        /// </summary>
        public Uuid Uuid { get; }

        /// <summary>
        /// The device associated with this service
        /// </summary>
        public IBleDevice Device { get; }

        /// <summary>
        /// Characteristics
        /// </summary>
        public IReadOnlyList<IBleCharacteristic> Characteristics => _characteristics;

        /// <summary>
        /// Included services
        /// </summary>
        public IReadOnlyList<IBleService> IncludedServices => _includedServices;

        /// <param name="uuid">The uuid of the service</param>
        /// <param name="device">The device that has the service</param>
        /// <param name="commandManager">Used to execute commands</param>
        /// <param name="eventDispatcher">Used to dispatch events</param>
        /// <exception cref="ArgumentNullException">If device, commandManager or eventDispatcher is null</exception>
        public BleService(Uuid uuid, IBleDevice device, ICommandManager commandManager, IDispatcher eventDispatcher, ILoggerFactory loggerFactory)
        {
            Uuid = uuid;
            Device = device ?? throw new ArgumentNullException(nameof(device));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));
            // A null logger factory is accepted and replaced, unlike the other dependencies, which
            // throw.
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _characteristics = new List<BleCharacteristic>();
            _includedServices = new List<BleService>();
            _discoverCharacteristicsLock = new object();
            _discoverIncludedServicesLock = new object();
            _logger = _loggerFactory.CreateLogger(nameof(BleService));
            _apiLogger = new ApiLogger(_logger);
            _logger.Debug($"BleService with Id {Uuid} created (Device: {Device.DeviceId})");
        }

        /// <summary>
        /// Discovers the device's characteristics.
        /// </summary>
        /// <param name="uuids">The characteristics to discover. If no ids are specified, all characteristics will be discovered</param>
        /// <exception cref="TimeoutException">If a timeout occured during command execution</exception>
        /// <exception cref="NotConnectedException">If the device was disconnected during command execution</exception>
        /// <exception cref="BleCommandException">If the response message doesn't indicate success</exception>
        public async Task<IEnumerable<IBleCharacteristic>> DiscoverCharacteristics(params Uuid[] uuids)
        {
            // A null params array is treated like an empty one, which means "discover everything".
            uuids = uuids ?? Array.Empty<Uuid>();
            var askingForAllCharacteristics = !uuids.Any();

            _apiLogger.LogApiEntryWithUuids(nameof(DiscoverCharacteristics), uuids);

            if (!_fullDiscoverDone)
            {
                Uuid[] uuidsToSend;
                lock (_discoverCharacteristicsLock)
                {
                    // Only uuids not yet cached are sent to the proxy; asking for A and B when A
                    // is already known sends just B.
                    uuidsToSend = uuids.Where(CharacteristicsIsUnknown).ToArray();
                }

                // Needs at least one requested uuid, so a request for all characteristics never
                // takes this shortcut even if the cache is non-empty.
                if (uuids.Any() && !uuidsToSend.Any())
                {
                    // The client code is asking for specific characteristics, and
                    // all of them are already discovered. Return them without calling
                    // the proxy.
                    _logger.Debug($"{nameof(DiscoverCharacteristics)}: All uuids asked for has already been discovered");
                    lock (_discoverCharacteristicsLock)
                    {
                        return _characteristics.Where(c => uuids.Contains(c.Uuid)).ToList();
                    }
                }
                
                // When all characteristics are wanted, uuidsToSend is empty, so the command
                // carries an empty uuid list.
                var command = new DiscoverCharacteristicsCommand
                {
                    DeviceId = Device.DeviceId,
                    ServiceId = Uuid,
                    Parameters =
                    {
                        CharacteristicUuids = uuidsToSend
                    }
                };

                DiscoverCharacteristicsResponse response;

                try
                {
                    response = await Execute(async () =>
                    {
                        var r = await _commandManager.SendAsync<DiscoverCharacteristicsResponse>(command)
                            .ConfigureAwait(false);
                        if (r.IsSuccess())
                        {
                            if (askingForAllCharacteristics)
                            {
                                // The flag is set before the cache is updated, and outside the
                                // lock.
                                _fullDiscoverDone = true;
                            }

                            if (_logger.IsDebugEnabled)
                            {
                                _apiLogger.LogEntitiesReceived(
                                    $"{nameof(DiscoverCharacteristics)}: Characteristics received from proxy",
                                    r.Characteristics.Select(c => c.Uuid).ToArray());
                            }

                            UpdateCharacteristics(r);
                        }

                        return r;
                    }).ConfigureAwait(false);
                }
                catch (Exception e) when (!(e is TimeoutException) && !(e is NotConnectedException))
                {
                    _logger.Error(e, "Error discovering characteristics for service: " + e.Message);
                    throw new BleCommandException("Error discovering characteristics for device: " + e.Message, e);
                }

                // A response that did not indicate success is returned from Execute rather than
                // thrown, so it is turned into an exception here, outside the try block and
                // therefore not wrapped twice.
                if (!response.IsSuccess())
                {
                    throw new BleCommandException("DiscoverCharacteristics failed : " + response.ErrorMessage);
                }
            }
            else
            {
                _logger.Debug($"{nameof(DiscoverCharacteristics)}: Full discovery already done. Skipping call to proxy");
            }

            List<BleCharacteristic> discoveredCharacteristicsToReturn;

            lock (_discoverCharacteristicsLock)
            {
                // Results come from the cache, not the response, so uuids the device did not
                // report are simply absent: asking for A and B when only A was found returns a
                // list with A.
                discoveredCharacteristicsToReturn = askingForAllCharacteristics
                    ? _characteristics.ToList()
                    : _characteristics.Where(c => uuids.Contains(c.Uuid)).ToList();
            }

            if (_logger.IsDebugEnabled)
            {
                _apiLogger.LogEntitiesReceived($"{nameof(DiscoverCharacteristics)}: Characteristics returned",
                    discoveredCharacteristicsToReturn.Select(c => c.Uuid).ToArray());
            }

            return discoveredCharacteristicsToReturn;
        }

        /// <summary>
        /// Adds a characteristic object for each reported uuid not yet cached; existing instances
        /// stay in place, so references held by callers remain valid across repeated discoveries.
        /// </summary>
        private void UpdateCharacteristics(DiscoverCharacteristicsResponse response)
        {
            lock (_discoverCharacteristicsLock)
            {
                var charNotPreviouslyAdded = response.Characteristics.Where(c => CharacteristicsIsUnknown(c.Uuid))
                    .ToArray();

                if (charNotPreviouslyAdded.Any())
                {
                    var characteristics = charNotPreviouslyAdded.Select(c =>
                        new BleCharacteristic(c.Uuid, this, c.Properties, _commandManager, _eventDispatcher, _loggerFactory));
                    _characteristics.AddRange(characteristics);
                }
            }
        }

        /// <summary>
        /// Linear search over the cache; callers hold _discoverCharacteristicsLock while calling
        /// it.
        /// </summary>
        private bool CharacteristicsIsUnknown(Uuid uuid)
        {
            var c = _characteristics.Find(ch => ch.Uuid == uuid);
            return c == null;
        }

        /// <summary>
        /// Discover included services
        /// </summary>
        /// <exception cref="TimeoutException">If a timeout occured during command execution</exception>
        /// <exception cref="NotConnectedException">If the device was disconnected during command execution</exception>
        /// <exception cref="BleCommandException">If the response message doesn't indicate success</exception>
        public async Task<IEnumerable<IBleService>> DiscoverIncludedServices()
        {
            _apiLogger.LogApiEntry(nameof(DiscoverIncludedServices), null);

            // Once included services have been discovered they are never requested again; the
            // cached list is returned as a copied array.
            if(_includedServicesDiscovered)
            {
                _logger.Debug($"{nameof(DiscoverIncludedServices)}: Full discovery already done. Skipping call to proxy");
                lock(_discoverIncludedServicesLock)
                {
                    return _includedServices.ToArray();
                }
            }

            var command = new DiscoverIncludedServicesCommand
            {
                DeviceId = Device.DeviceId,
                ServiceId = Uuid
            };

            DiscoverIncludedServicesResponse response;

            try
            {
                // On success the cache is updated inside the delegate, and the failure check below
                // runs only after Execute returns.
                response = await Execute(async () =>
                {
                    var r = await _commandManager.SendAsync<DiscoverIncludedServicesResponse>(command)
                        .ConfigureAwait(false);
                    if (r.IsSuccess())
                    {
                        UpdateIncludedServices(r);
                    }

                    return r;
                }).ConfigureAwait(false);
            }
            catch (Exception e) when (!(e is TimeoutException) && !(e is NotConnectedException))
            {
                _logger.Error(e, "Error discovering included services for service: " + e.Message);
                throw new BleCommandException("Error discovering included services for device: " + e.Message, e);
            }

            if (!response.IsSuccess())
            {
                throw new BleCommandException("DiscoverIncludedServices failed : " + response.ErrorMessage);
            }

            // Runs a second time on success; the flag check inside UpdateIncludedServices keeps
            // this call from adding the services again.
            UpdateIncludedServices(response);

            lock(_discoverIncludedServicesLock)
            {
                return _includedServices.ToArray();
            }
        }

        private void UpdateIncludedServices(DiscoverIncludedServicesResponse response)
        {
            if(_logger.IsDebugEnabled)
            {
                _apiLogger.LogEntitiesReceived(
                    $"{nameof(DiscoverIncludedServices)}: Included Services received from proxy",
                    response.Services);
            }

            // New BleService objects are built before taking the lock; if the list was already
            // filled they are discarded and only logged.
            var discovered = response.Services.Select(s => new BleService(s, Device, _commandManager, _eventDispatcher, _loggerFactory)).ToList();

            lock(_discoverIncludedServicesLock)
            {
                // Only the first successful update fills the list, so concurrent or repeated calls
                // cannot duplicate entries.
                if(!_includedServicesDiscovered)
                {
                    _includedServices.AddRange(discovered);
                }

                _includedServicesDiscovered = true;
            }

            if(_logger.IsDebugEnabled)
            {
                _apiLogger.LogEntitiesReceived($"{nameof(DiscoverIncludedServices)}: Included Services returned",
                    discovered.Select(c => c.Uuid).ToArray());
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name, giving a label such as
        /// "DiscoverIncludedServices, Id=&lt;service uuid&gt;" for the executor's logging.
        /// </summary>
        private Task<T> Execute<T>(Func<Task<T>> task, [CallerMemberName] string operation = null) where T : CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses.ResponseBase
        {
            return BleDeviceCommandExecutor.ExecuteWithDisconnectHandling(Device, _logger,
                $"{operation ?? string.Empty}, Id={Uuid}", task);
        }

        /// <summary>
        /// Does nothing when called with disposing false; the _disposed flag makes repeated Dispose
        /// calls harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(!_disposed)
                {
                    // Included services are BleService instances, so this recursively disposes
                    // their own included services and characteristics.
                    foreach(var i in _includedServices)
                    {
                        i.Dispose();
                    }

                    _includedServices.Clear();

                    foreach (var c in _characteristics)
                    {
                        c.Dispose();
                    }

                    _characteristics.Clear();

                    _disposed = true;
                }
            }
        }

        public bool Equals(BleService other)
        {
            if(ReferenceEquals(null, other))
            {
                return false;
            }
            if(ReferenceEquals(this, other))
            {
                return true;
            }
            // Two distinct instances for the same uuid on the same device are equal, for example
            // one created by device discovery and one as an included service.
            return Uuid.Equals(other.Uuid) && Device.Equals(other.Device);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj))
            {
                return false;
            }
            if(ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type, so a subclass instance never equals a BleService.
            if(obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BleService)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same two fields used by Equals, so equal services get equal hash codes;
            // multiplying by 397 keeps swapped values from colliding trivially.
            return (Uuid.GetHashCode() * 397) ^ Device.GetHashCode();
        }

        public static bool operator == (BleService left, BleService right)
        {
            // The static object.Equals handles null on either side, then calls the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator != (BleService left, BleService right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return $"Service UUID: {Uuid}";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
