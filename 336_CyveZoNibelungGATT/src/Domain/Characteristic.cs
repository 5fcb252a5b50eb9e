using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.GATT.Domain
{
    /// <summary>
    /// Defines a C# wrapped instance of an actual Gatt Characteristic on a ble peripheral device.
    /// </summary>
    public class Characteristic : GattEntityBase, ICharacteristic, ICharacteristicEx
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The values of the Client Characteristic Configuration Descriptor, in the order of
        /// CccdHelper's value table.
        /// </summary>
        public enum CccdState
        {
            None,
            Notify,
            Indicate
        }

        private readonly IAttController _attController;
        private readonly CccdHelper _cccdHelper;
        private readonly object _callbackLock = new object();
        private ServerInitiatedCallback _notificationCallback;
        private ServerInitiatedCallback _indicationCallback;
        private DescriptorCollection _descriptors;

        public event EventHandler<NotificationEventArgs> OnNotification;

        /// <summary>
        /// This class should never be instantiated directly, instead use the GattEntityFactory.
        /// </summary>
        protected internal Characteristic(IGattProtocol protocol, IAttController attController, CharProperties properties,
            AttributeHandle handle, AttributeHandle valueHandle, Uuid uuid) : base(protocol, handle, uuid)
        {
            _attController = attController ?? throw new ArgumentNullException(nameof(attController));
            Properties = properties;
            ValueHandle = valueHandle;
            _cccdHelper = new CccdHelper(this, Logger);

            _attController.OnNotification += AttControllerOnNotification;
            _attController.OnIndication += AttControllerOnIndication;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Instantiating GATT {0}(Uuid: {1} ({2}), Value Handle: {3})", GetType().Name, TryGetKnownName(), Uuid, ValueHandle);
            }
        }

        /// <summary>
        /// Builds the characteristic again on another protocol, keeping its descriptor handles.
        /// </summary>
        public static Characteristic CreateFromCharacteristics(Characteristic from, IGattProtocol protocol, IAttController attController)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));

            return new Characteristic(protocol, attController, from.Properties, from.Handle, from.ValueHandle, from.Uuid)
            {
                DescriptorStartHandle = from.DescriptorStartHandle,
                DescriptorEndHandle = from.DescriptorEndHandle
            };
        }

        public CharProperties Properties { get; }

        public AttributeHandle ValueHandle { get; }

        public AttributeHandle? DescriptorStartHandle { get; private set; }

        public AttributeHandle? DescriptorEndHandle { get; private set; }

        public bool AnyDescriptors => DescriptorStartHandle.HasValue && DescriptorEndHandle.HasValue;

        public bool CanRead => Properties.HasFlag(CharProperties.Read);

        public bool CanWrite => Properties.HasFlag(CharProperties.Write);

        public bool CanWriteWithoutResponse => Properties.HasFlag(CharProperties.WriteWithoutResponse);

        public bool CanWriteAny => CanWrite || CanWriteWithoutResponse;

        public bool CanNotify => Properties.HasFlag(CharProperties.Notify);

        public bool CanIndicate => Properties.HasFlag(CharProperties.Indicate);

        /// <summary>
        /// Discovered on first access.
        /// </summary>
        public DescriptorCollection Descriptors
        {
            get
            {
                if (_descriptors != null)
                {
                    return _descriptors;
                }

                EnsureNotDisposed();
                _descriptors = new DescriptorCollection(Protocol.DiscoverCharacteristicDescriptors(this, false).ToList());
                return _descriptors;
            }
        }

        /// <summary>
        /// The Characteristic User Description, or null when the characteristic has none.
        /// </summary>
        public string UserDescription
        {
            get
            {
                var descriptor = AnyDescriptors ? Descriptors[GattConsts.Uuids.CharacteristicUserDescriptionUuid] : null;
                return descriptor == null ? null : Encoding.UTF8.GetString(descriptor.ReadValue());
            }
        }

        public CharacteristicExtendedProperties ExtendedPropertieses
        {
            get
            {
                var descriptor = Properties.HasFlag(CharProperties.ExtendedProperties) && AnyDescriptors
                    ? Descriptors[GattConsts.Uuids.CharacteristicExtendedPropertiesUuid]
                    : null;
                var value = descriptor?.ReadValue();
                return value == null || value.Length < 2 ? CharacteristicExtendedProperties.None : (CharacteristicExtendedProperties)BitConverter.ToUInt16(value, 0);
            }
        }

        public void SetDescriptorHandles(AttributeHandle startHandle, AttributeHandle endHandle)
        {
            DescriptorStartHandle = startHandle;
            DescriptorEndHandle = endHandle;
            _descriptors = null;
        }

        public void SetNoDescriptorHandles()
        {
            DescriptorStartHandle = null;
            DescriptorEndHandle = null;
            _descriptors = null;
        }

        #region Read and write

        /// <summary>
        /// A response of MTU minus one bytes may have been cut off, so the rest is read as a long
        /// value, as for descriptors.
        /// </summary>
        public byte[] ReadValue()
        {
            Logger.Debug("ReadValue({0})", ValueHandle);
            EnsureNotDisposed();

            var result = Protocol.ReadCharacteristicsValue(ValueHandle);
            if (result.Length == _attController.MtuSize - 1)
            {
                result = PackingHelpers.Combine(result, Protocol.ReadCharacteristicsLongValue(ValueHandle, result.Length));
            }

            return result;
        }

        public async Task<byte[]> ReadValueAsync()
        {
            Logger.Debug("ReadValueAsync({0})", ValueHandle);
            EnsureNotDisposed();

            var result = await Protocol.ReadCharacteristicsValueAsync(ValueHandle);
            if (result.Length == _attController.MtuSize - 1)
            {
                result = PackingHelpers.Combine(result, await Protocol.ReadCharacteristicsLongValueAsync(ValueHandle, result.Length));
            }

            return result;
        }

        public void WriteValue(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            Protocol.WriteCharacteristicValue(ValueHandle, value);
        }

        public void WriteValue(IEnumerable<byte> value) => WriteValue(value?.ToArray());

        public async Task WriteValueAsync(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            await Protocol.WriteCharacteristicValueAsync(ValueHandle, value);
        }

        public Task WriteValueAsync(IEnumerable<byte> value) => WriteValueAsync(value?.ToArray());

        public void WriteValueWithoutResponse(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            Protocol.WriteCharacteristicValueNoResponse(ValueHandle, value);
        }

        public void WriteValueWithoutResponse(IEnumerable<byte> value) => WriteValueWithoutResponse(value?.ToArray());

        public async Task WriteValueWithoutResponseAsync(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            await Protocol.WriteCharacteristicValueNoResponseAsync(ValueHandle, value);
        }

        public Task WriteValueWithoutResponseAsync(IEnumerable<byte> value) => WriteValueWithoutResponseAsync(value?.ToArray());

        public void WriteLongValue(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            Protocol.WriteCharacteristicLongValue(ValueHandle, value);
        }

        public void WriteLongValue(IEnumerable<byte> value) => WriteLongValue(value?.ToArray());

        public async Task WriteLongValueAsync(byte[] value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            EnsureNotDisposed();

            await Protocol.WriteCharacteristicLongValueAsync(ValueHandle, value);
        }

        public Task WriteLongValueAsync(IEnumerable<byte> value) => WriteLongValueAsync(value?.ToArray());

        #endregion

        #region Notification and indication

        public void EnableNotification() => EnableNotification(null);

        public void EnableNotification(ServerInitiatedCallback callback, bool writeCccd = true)
        {
            EnsureNotDisposed();
            lock (_callbackLock) _notificationCallback = callback;
            if (writeCccd) _cccdHelper.WriteCccdValue(CccdState.Notify);
        }

        public async Task EnableNotificationAsync(ServerInitiatedCallback callback = null, bool writeCccd = true)
        {
            EnsureNotDisposed();
            lock (_callbackLock) _notificationCallback = callback;
            if (writeCccd) await _cccdHelper.WriteCccdValueAsync(CccdState.Notify);
        }

        public void DisableNotification()
        {
            lock (_callbackLock) _notificationCallback = null;
            _cccdHelper.WriteCccdValue(CccdState.None);
        }

        public async Task DisableNotificationAsync()
        {
            lock (_callbackLock) _notificationCallback = null;
            await _cccdHelper.WriteCccdValueAsync(CccdState.None);
        }

        public void EnableIndication() => EnableIndication(null);

        public void EnableIndication(ServerInitiatedCallback callback, bool writeCccd = true)
        {
            EnsureNotDisposed();
            lock (_callbackLock) _indicationCallback = callback;
            if (writeCccd) _cccdHelper.WriteCccdValue(CccdState.Indicate);
        }

        public async Task EnableIndicationAsync(ServerInitiatedCallback callback = null, bool writeCccd = true)
        {
            EnsureNotDisposed();
            lock (_callbackLock) _indicationCallback = callback;
            if (writeCccd) await _cccdHelper.WriteCccdValueAsync(CccdState.Indicate);
        }

        public void DisableIndication()
        {
            lock (_callbackLock) _indicationCallback = null;
            _cccdHelper.WriteCccdValue(CccdState.None);
        }

        public async Task DisableIndicationAsync()
        {
            lock (_callbackLock) _indicationCallback = null;
            await _cccdHelper.WriteCccdValueAsync(CccdState.None);
        }

        public ServerValueEventArgs WaitForNotification(TimeSpan timeout, bool enableDisableNotification = true)
            => WaitForNotification(timeout, CancellationToken.None, enableDisableNotification);

        /// <summary>
        /// Null when nothing arrives within the timeout.
        /// </summary>
        public ServerValueEventArgs WaitForNotification(TimeSpan timeout, CancellationToken cancellationToken, bool enableDisableNotification = true)
        {
            using (var received = new BlockingCollection<ServerValueEventArgs>())
            {
                EnableNotification(args => received.Add(args), enableDisableNotification);
                try
                {
                    return received.TryTake(out var args, (int)timeout.TotalMilliseconds, cancellationToken) ? args : null;
                }
                finally
                {
                    if (enableDisableNotification) DisableNotification();
                    else lock (_callbackLock) _notificationCallback = null;
                }
            }
        }

        public ServerValueEventArgs WaitForIndication(TimeSpan timeout, bool enableDisableIndication = true)
            => WaitForIndication(timeout, CancellationToken.None, enableDisableIndication);

        public ServerValueEventArgs WaitForIndication(TimeSpan timeout, CancellationToken cancellationToken, bool enableDisableIndication = true)
        {
            using (var received = new BlockingCollection<ServerValueEventArgs>())
            {
                EnableIndication(args => received.Add(args), enableDisableIndication);
                try
                {
                    return received.TryTake(out var args, (int)timeout.TotalMilliseconds, cancellationToken) ? args : null;
                }
                finally
                {
                    if (enableDisableIndication) DisableIndication();
                    else lock (_callbackLock) _indicationCallback = null;
                }
            }
        }

        private void AttControllerOnNotification(object sender, ServerInitiatedEventArgs e)
        {
            ServerInitiatedCallback callback;
            lock (_callbackLock) callback = _notificationCallback;
            Dispatch(e, callback);
        }

        private void AttControllerOnIndication(object sender, ServerInitiatedEventArgs e)
        {
            ServerInitiatedCallback callback;
            lock (_callbackLock) callback = _indicationCallback;
            Dispatch(e, callback);
        }

        private void Dispatch(ServerInitiatedEventArgs e, ServerInitiatedCallback callback)
        {
            if (e.AttributeHandle != ValueHandle)
            {
                return;
            }

            OnNotification?.Invoke(this, new NotificationEventArgs(e.Value));
            callback?.Invoke(new ServerValueEventArgs(e));
        }

        #endregion

        public string GetPropertiesAsString()
        {
            return string.Join(", ", Enum.GetValues(typeof(CharProperties)).Cast<CharProperties>()
                .Where(p => p != CharProperties.None && Properties.HasFlag(p)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _attController.OnNotification -= AttControllerOnNotification;
                _attController.OnIndication -= AttControllerOnIndication;
                OnNotification = null;
            }

            base.Dispose(disposing);
        }

        #region Equality

        public bool Equals(ICharacteristic other)
        {
            return other is Characteristic characteristic && Equals(characteristic);
        }

        protected bool Equals(Characteristic other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return Uuid == other.Uuid && Handle == other.Handle && ValueHandle == other.ValueHandle;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj != null && obj.GetType() == GetType() && Equals((Characteristic)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Handle.GetHashCode() * 397) ^ (Uuid != null ? Uuid.GetHashCode() : 0);
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Uuid: {TryGetKnownName()} ({Uuid}), Handle: {Handle}, Value Handle: {ValueHandle}, Properties: {GetPropertiesAsString()}";
        }

        #endregion
    }
}
