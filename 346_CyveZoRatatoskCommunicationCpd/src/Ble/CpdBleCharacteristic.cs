using CyveZo.Ratatosk.Communication.Cpd.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Cpd.Ble
{
    /// <summary>
    /// A CPD characteristic seen through the cross-platform contract: reads, writes and
    /// notifications go to the CPD characteristic; the last value read or received is kept.
    /// </summary>
    internal sealed class CpdBleCharacteristic : IBleCharacteristic, IDisposable
    {
        private readonly ILogger _logger;
        private global::Nibelung.CPD.GATT.ICharacteristic _cpdCharacteristic;
        private List<CpdBleDescriptor> _descriptors = new List<CpdBleDescriptor>();

        public CpdBleCharacteristic(global::Nibelung.CPD.GATT.ICharacteristic characteristic, IBleService service, ILoggerFactory loggerFactory)
        {
            _cpdCharacteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            Service = service;
            Uuid = _cpdCharacteristic.Uuid.GetAsXPlatformUuid();
            _logger = (loggerFactory ?? new NullLoggerFactory()).CreateLogger($"CpdBleCharacteristic : {Uuid}");
        }

        public event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

        public event EventHandler<IndicationReceivedEventArgs> IndicationReceived;

        public Uuid Uuid { get; }

        public IReadOnlyCollection<byte> Value { get; private set; }

        public IBleService Service { get; }

        public IReadOnlyList<IBleDescriptor> Descriptors => _descriptors;

        /// <summary>
        /// Both sides number the properties as the Bluetooth specification does.
        /// </summary>
        public CharProperties Properties => (CharProperties)(int)_cpdCharacteristic.Properties;

        public bool CanRead => _cpdCharacteristic.CanRead;

        public bool CanWrite => _cpdCharacteristic.CanWrite;

        public bool CanWriteWithoutResponse => _cpdCharacteristic.CanWriteWithoutResponse;

        public bool CanNotify => _cpdCharacteristic.CanNotify;

        public bool CanIndicate => _cpdCharacteristic.CanIndicate;

        public bool NotificationsEnabled { get; private set; }

        public bool IndicationsEnabled { get; private set; }

        public async Task<byte[]> Read()
        {
            CpdLogHelper.LogApiCall(_logger);
            var value = (await _cpdCharacteristic.ReadValueAsync().ConfigureAwait(false)).Data.ToArray();
            Value = value;
            return value;
        }

        public Task Write(byte[] value, bool writeWithoutResponse)
        {
            CpdLogHelper.LogApiCall(_logger);
            return writeWithoutResponse ? _cpdCharacteristic.WriteValueWithoutResponseAsync(value) : _cpdCharacteristic.WriteValueAsync(value);
        }

        public async Task EnableNotifications()
        {
            CpdLogHelper.LogApiCall(_logger);
            await _cpdCharacteristic.EnableNotificationAsync(e =>
            {
                Value = e.Value;
                NotificationReceived?.Invoke(this, new NotificationReceivedEventArgs(this, e.Value));
            }).ConfigureAwait(false);
            NotificationsEnabled = true;
        }

        public async Task DisableNotifications()
        {
            CpdLogHelper.LogApiCall(_logger);
            await _cpdCharacteristic.DisableNotificationAsync().ConfigureAwait(false);
            NotificationsEnabled = false;
        }

        public async Task EnableIndications()
        {
            CpdLogHelper.LogApiCall(_logger);
            await _cpdCharacteristic.EnableIndicationAsync(e =>
            {
                Value = e.Value;
                IndicationReceived?.Invoke(this, new IndicationReceivedEventArgs(this, e.Value));
                e.SendConfirmation();
            }).ConfigureAwait(false);
            IndicationsEnabled = true;
        }

        public async Task DisableIndications()
        {
            CpdLogHelper.LogApiCall(_logger);
            await _cpdCharacteristic.DisableIndicationAsync().ConfigureAwait(false);
            IndicationsEnabled = false;
        }

        /// <summary>
        /// A null or empty filter returns every descriptor.
        /// </summary>
        public Task<IEnumerable<IBleDescriptor>> DiscoverDescriptors(params Uuid[] uuids)
        {
            CpdLogHelper.LogApiCall(_logger);
            if (!_descriptors.Any())
            {
                _descriptors = _cpdCharacteristic.Descriptors.Select(d => new CpdBleDescriptor(d, this)).ToList();
            }

            if (uuids != null && uuids.Any())
            {
                return Task.FromResult<IEnumerable<IBleDescriptor>>(_descriptors.Where(d => uuids.Contains(d.Uuid)));
            }

            return Task.FromResult<IEnumerable<IBleDescriptor>>(_descriptors);
        }

        public void Dispose()
        {
            NotificationReceived = null;
            IndicationReceived = null;
            _cpdCharacteristic = null;
        }
    }
}
