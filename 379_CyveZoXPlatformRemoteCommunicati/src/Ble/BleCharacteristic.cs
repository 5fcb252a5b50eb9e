using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    /// <summary>
    /// Central-side proxy for one characteristic of a remote BLE device. Commands go out through
    /// the command manager; notifications and indications arrive through the dispatcher under
    /// this characteristic's key.
    /// </summary>
    internal class BleCharacteristic : IBleCharacteristic, IDisposable
    {
        private readonly ICommandManager _commandManager;
        private readonly IDispatcher _eventDispatcher;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly ApiLogger _apiLogger;
        private readonly List<BleDescriptor> _descriptors = new List<BleDescriptor>();
        private bool _disposed;

        public BleCharacteristic(Uuid uuid, IBleService service, CharProperties properties, ICommandManager commandManager, IDispatcher eventDispatcher, ILoggerFactory loggerFactory)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));
            _loggerFactory = loggerFactory ?? new NullLoggerFactory();
            _logger = _loggerFactory.CreateLogger(nameof(BleCharacteristic));
            _apiLogger = new ApiLogger(_logger);

            Uuid = uuid;
            Properties = properties;

            _eventDispatcher.RegisterCharacteristicEventListener(service.Device, service, this, new EventListener<NotificationReceivedEvent>(NotificationReceivedListener));
            _eventDispatcher.RegisterCharacteristicEventListener(service.Device, service, this, new EventListener<IndicationReceivedEvent>(IndicationReceivedListener));

            _logger.Debug($"{nameof(BleCharacteristic)} with Id {Uuid} created (Service: {Service.Uuid})");
        }

        public Uuid Uuid { get; }
        public IReadOnlyCollection<byte> Value { get; private set; } = Array.Empty<byte>();
        public IBleService Service { get; }
        public IReadOnlyList<IBleDescriptor> Descriptors => _descriptors;
        public CharProperties Properties { get; }
        public bool CanRead => Properties.HasFlag(CharProperties.Read);
        public bool CanWrite => Properties.HasFlag(CharProperties.Write);
        public bool CanWriteWithoutResponse => Properties.HasFlag(CharProperties.WriteWithoutResponse);
        public bool CanNotify => Properties.HasFlag(CharProperties.Notify);
        public bool CanIndicate => Properties.HasFlag(CharProperties.Indicate);
        public bool NotificationsEnabled { get; private set; }
        public bool IndicationsEnabled { get; private set; }

        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        public async Task<byte[]> Read()
        {
            _apiLogger.LogApiEntry(nameof(Read));
            var response = await Send<ReadCharacteristicResponse>(With(new ReadCharacteristicCommand())).ConfigureAwait(false);
            Value = response.Value ?? Array.Empty<byte>();
            return Value.ToArray();
        }

        public async Task Write(byte[] value, bool writeWithoutResponse)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            _apiLogger.LogApiEntry(nameof(Write), $"{value.Length} bytes, writeWithoutResponse: {writeWithoutResponse}");
            var command = With(new WriteCharacteristicCommand());
            command.Parameters.Value = value.ToArray();
            command.Parameters.WriteWithoutResponse = writeWithoutResponse;
            await Send<WriteCharacteristicResponse>(command).ConfigureAwait(false);
            Value = value.ToArray();
        }

        public async Task EnableNotifications() => NotificationsEnabled = await SetNotifications(true).ConfigureAwait(false);

        public async Task DisableNotifications() => NotificationsEnabled = await SetNotifications(false).ConfigureAwait(false);

        public async Task EnableIndications() => IndicationsEnabled = await SetIndications(true).ConfigureAwait(false);

        public async Task DisableIndications() => IndicationsEnabled = await SetIndications(false).ConfigureAwait(false);

        public async Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids)
        {
            _apiLogger.LogApiEntryWithUuids(nameof(DiscoverDescriptors), uuids);
            var response = await Send<DiscoverDescriptorsResponse>(With(new DiscoverDescriptorsCommand())).ConfigureAwait(false);

            lock (_descriptors)
            {
                _descriptors.AddRange(response.Descriptors
                    .Where(d => _descriptors.All(known => known.Uuid != d))
                    .Select(d => new BleDescriptor(d, this, _commandManager, _loggerFactory)));

                return uuids == null || uuids.Length == 0
                    ? _descriptors.ToList()
                    : _descriptors.Where(d => uuids.Contains(d.Uuid)).ToList();
            }
        }

        private async Task<bool> SetNotifications(bool enable)
        {
            _apiLogger.LogApiEntry(nameof(SetNotifications), enable.ToString());
            var command = With(new SetNotificationsStatusCommand());
            command.Parameters.Enable = enable;
            await Send<SetNotificationsStatusResponse>(command).ConfigureAwait(false);
            return enable;
        }

        private async Task<bool> SetIndications(bool enable)
        {
            _apiLogger.LogApiEntry(nameof(SetIndications), enable.ToString());
            var command = With(new SetIndicationsStatusCommand());
            command.Parameters.Enable = enable;
            await Send<SetIndicationsStatusResponse>(command).ConfigureAwait(false);
            return enable;
        }

        private T With<T>(T command) where T : CharacteristicCommandBase
        {
            command.DeviceId = Service.Device.DeviceId;
            command.ServiceId = Service.Uuid;
            command.CharacteristicId = Uuid;
            return command;
        }

        private async Task<T> Send<T>(CharacteristicCommandBase command, [CallerMemberName] string operation = null) where T : ResponseBase
        {
            try
            {
                var response = await BleDeviceCommandExecutor.ExecuteWithDisconnectHandling(
                    Service.Device, _logger, $"{operation}, Id={Uuid}",
                    () => _commandManager.SendAsync<T>(command)).ConfigureAwait(false);

                if (response.IsSuccess())
                {
                    return response;
                }

                if (response.ErrorCode == ResponseErrors.InsufficientAuthentication)
                {
                    throw new InsufficientAuthenticationException($"{operation} failed: Insufficient Authentication");
                }

                throw new BleCommandException($"{operation} failed");
            }
            catch (Exception ex) when (!(ex is TimeoutException) && !(ex is NotConnectedException))
            {
                _logger.Error(ex, $"Error in {operation} for characteristic {Uuid}: {ex.Message}");
                throw new BleCommandException($"Error in {operation} for characteristic {Uuid}: {ex.Message}", ex);
            }
        }

        private Task NotificationReceivedListener(object sender, NotificationReceivedEvent args)
        {
            Value = args.Data;
            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(NotificationReceived), NotificationReceived,
                () => new NotificationReceivedEventArgs(this, args.Data));
        }

        private Task IndicationReceivedListener(object sender, IndicationReceivedEvent args)
        {
            Value = args.Data;
            return EventHelpers.InvokeAsyncEvent(_logger, this, nameof(IndicationReceived), IndicationReceived,
                () => new IndicationReceivedEventArgs(this, args.Data));
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                NotificationReceived = null;
                IndicationReceived = null;
                _eventDispatcher.UnregisterCharacteristicAllEventListeners(this);
            }
        }

        public override string ToString() => $"Characteristic UUID: {Uuid}";
    }
}
