/*
 * Wraps a lower-level GATT characteristic object behind the public characteristic interface and
 * forwards every property read and value operation to it. Each read, write and subscribe call
 * first runs MustBeConnected and then reaches the wrapped object, either directly or through
 * ActionLogHelper with the operation name as a label. Descriptors are built lazily on first access
 * and cached. When a connection is re-established, FixupConnectionInternal swaps in a recreated
 * wrapped object and repeats the fixup on any cached descriptors. Equality and hashing are based
 * on the wrapped object, not on this wrapper instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.GATT;
using AttributeHandle = CyveZo.Nibelung.Core.Domain.AttributeHandle;
using IBaseCharacteristic = CyveZo.Nibelung.Communication.Base.GATT.ICharacteristic;
using IBaseDescriptor = CyveZo.Nibelung.Communication.Base.GATT.IDescriptor;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using Uuid = Nibelung.Domain.Uuid;
using Nibelung.CPD.Device;
using ICharacteristicEx = Nibelung.CPD.Internal.ICharacteristicEx;

namespace Nibelung.CPD.GATT
{
    internal sealed class Characteristic : GattEntity, ICharacteristicEx, ICharacteristic
    {
        #region Fields

        /// <summary>
        /// Not readonly because FixupConnectionInternal replaces it with a recreated instance, so
        /// every member that reads it sees the most recent connection's object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IBaseCharacteristic _gattCharacteristic;
        /// <summary>
        /// Fixed at construction; when false, DescriptorFilter drops descriptors whose Uuid equals
        /// the CCCD Uuid from the Descriptors collection.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly bool _enableAllDescriptors;
        /// <summary>
        /// Stays null until Descriptors is first read; FixupConnectionInternal fixes up only the
        /// descriptors created by then.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DescriptorCollection _descriptors;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly ActionLogHelper ActionLogHelper = new ActionLogHelper(Logger);

        #endregion

        #region ICharacteristicEx implementation

        /// <summary>
        /// Hands out the wrapped object only when T is exactly the base characteristic interface.
        /// Any other T, including a base type of it or object, gets default(T), which is null
        /// because the as cast needs a reference type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        T ICharacteristicEx.GetByType<T>()
        {
            if (typeof(T) == typeof(IBaseCharacteristic))
            {
                return _gattCharacteristic as T;
            }

            return default(T);
        }

        /// <exclude />
        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle ICharacteristicEx.Handle
        {
            // Read from the current wrapped object, so after a fixup this reports the recreated
            // object's handle.
            get { return _gattCharacteristic.Handle; }
        }

        /// <exclude />
        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle ICharacteristicEx.ValueHandle
        {
            get { return _gattCharacteristic.ValueHandle; }
        }

        #endregion

        #region ICharacteristic implementation

        /// <inheritdoc />
        public IService Service { get; }

        /// <inheritdoc />
        public object Tag { get; set; }

        /// <inheritdoc />
        public Uuid Uuid
        {
            get { return _gattCharacteristic.Uuid; }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string UserDescription
        {
            get { return _gattCharacteristic.UserDescription; }
        }

        /// <inheritdoc />
        public bool CanRead
        {
            get { return _gattCharacteristic.CanRead; }
        }

        /// <inheritdoc />
        public bool CanWrite
        {
            get { return _gattCharacteristic.CanWrite; }
        }

        /// <inheritdoc />
        public bool CanWriteWithoutResponse
        {
            get { return _gattCharacteristic.CanWriteWithoutResponse; }
        }

        /// <inheritdoc />
        public bool CanWriteAny
        {
            get { return _gattCharacteristic.CanWriteAny; }
        }

        /// <inheritdoc />
        public bool CanNotify
        {
            get { return _gattCharacteristic.CanNotify; }
        }

        /// <inheritdoc />
        public bool CanIndicate
        {
            get { return _gattCharacteristic.CanIndicate; }
        }

        /// <inheritdoc />
        public CharProperties Properties
        {
            // Casts the wrapped object's property flags straight to CharProperties, so the two
            // flag sets must share numeric values.
            get { return (CharProperties)_gattCharacteristic.Properties; }
        }

        /// <inheritdoc />
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public DescriptorCollection Descriptors
        {
            get
            {
                // The connection check runs only while nothing is cached yet. Later reads return
                // the cached collection even while disconnected.
                if (_descriptors == null)
                {
                    MustBeConnected();
                    // If building the collection throws, _descriptors stays null and the next read
                    // tries again.
                    ActionLogHelper.ActionLogException(() =>
                    {
                        // Each Descriptor gets this characteristic as its parent and shares this
                        // entity's ConnectionStatus.
                        _descriptors = new DescriptorCollection(
                            _gattCharacteristic.Descriptors.Where(DescriptorFilter).Select(d => new Descriptor(this, d, ConnectionStatus)));
                    }, "Descriptors");
                }

                return _descriptors;
            }
        }

        #endregion

        #region Internal properties

        internal IBaseCharacteristic GattCharacteristic
        {
            get { return _gattCharacteristic; }
        }

        #endregion

        #region Constructor

        public Characteristic(IService service, IBaseCharacteristic gattCharacteristic, IConnectionStatus connectionStatus, bool enableAllDescriptors)
            : base(connectionStatus)
        {
            // Null service or gattCharacteristic fails here, so the rest of the class can use both
            // without null checks.
            Service = service ?? throw new ArgumentNullException(nameof(service));
            _gattCharacteristic = gattCharacteristic ?? throw new ArgumentNullException(nameof(gattCharacteristic));
            _enableAllDescriptors = enableAllDescriptors;
        }

        #endregion

        #region GattEntity implementation

        /// <summary>
        /// Order matters. The base fixup runs first, then the wrapped object is replaced. Cached
        /// descriptors are fixed up last, against the same factory.
        /// </summary>
        protected override void FixupConnectionInternal(IConnectionStatus connectionStatus, IGattEntityFactory gattFactory)
        {
            base.FixupConnectionInternal(connectionStatus, gattFactory);

            _gattCharacteristic = gattFactory.RecreateCharacteristic(_gattCharacteristic);

            // Descriptors that were never read need no fixup; the first read builds them from the
            // new wrapped object.
            if (_descriptors != null)
            {
                // re-fixup all descriptors we know about already
                foreach (var descriptor in _descriptors.OfType<Descriptor>())
                {
                    descriptor.FixupConnection(connectionStatus, gattFactory);
                }
            }
        }

        #endregion

        #region ICharacteristic implementation

        /// <inheritdoc />
        public GattValue ReadValue()
        {
            MustBeConnected();
            try
            {
                // The wrapped object's bytes are wrapped in a new GattValue on every call; nothing
                // is cached.
                var data = _gattCharacteristic.ReadValue();
                return new GattValue(data);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown through ExceptionDispatchInfo, which keeps
                // the original stack trace. The return null after it never runs and only satisfies
                // the compiler.
                Logger.Error(e, "Exception in ReadValue : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw(); return null;
            }
        }

        /// <inheritdoc />
        public async Task<GattValue> ReadValueAsync()
        {
            MustBeConnected();
            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context.
                var data = await _gattCharacteristic.ReadValueAsync().ConfigureAwait(false);
                return new GattValue(data);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in ReadValueAsync : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                return null;
            }
        }

        /// <inheritdoc />
        public void WriteValue(GattValue value)
        {
            // The null check runs before the connection check, so a null argument is reported even
            // when disconnected.
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            // Passes value.Data as it is, while WriteLongValue converts Data with ToArray first.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteValue(value.Data), "WriteValue");
        }

        /// <inheritdoc />
        public void WriteValue(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteValue(value), "WriteValue");
        }

        /// <inheritdoc />
        public Task WriteValueAsync(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            // Returns the task from ActionLogHelper without awaiting it, so the caller awaits the
            // write itself.
            return ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteValueAsync(value.Data), "WriteValueAsync");
        }

        /// <inheritdoc />
        public Task WriteValueAsync(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            return ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteValueAsync(value), "WriteValueAsync");
        }

        /// <inheritdoc />
        public void WriteValueWithoutResponse(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            try
            {
                // Only exceptions thrown synchronously by this call are logged here; the rethrow
                // keeps their stack trace.
                _gattCharacteristic.WriteValueWithoutResponse(value);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in WriteValueWithoutResponse : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        /// <inheritdoc />
        public void WriteValueWithoutResponse(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            try
            {
                _gattCharacteristic.WriteValueWithoutResponse(value.Data);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in WriteValueWithoutResponse : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }        

        /// <inheritdoc />
        public Task WriteValueWithoutResponseAsync(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            try
            {
                // This method is not async, so the catch below only sees exceptions thrown while
                // the task is being started. A task that faults later reaches the caller unlogged.
                return _gattCharacteristic.WriteValueWithoutResponseAsync(value);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in WriteValueWithoutResponseAsync : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                // Unreachable after the dispatch rethrow; it only gives the compiler a terminating
                // statement on this path.
                throw;
            }
        }

        /// <inheritdoc />
        public Task WriteValueWithoutResponseAsync(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            try
            {
                return _gattCharacteristic.WriteValueWithoutResponseAsync(value.Data);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception in WriteValueWithoutResponseAsync : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <inheritdoc />
        public void WriteLongValue(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            MustBeConnected();

             ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteLongValue(value), "WriteLongValue");
        }

        /// <inheritdoc />
        public void WriteLongValue(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            MustBeConnected();

            // Data is turned into a new array with LINQ ToArray because the wrapped long write
            // takes a byte array.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.WriteLongValue(value.Data.ToArray()), "WriteLongValue");
        }

        /// <inheritdoc />
        public async Task WriteLongValueAsync(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            MustBeConnected();

            try
            {
                // Awaited inside the try, so faults of the asynchronous write itself are logged
                // here, unlike in WriteValueWithoutResponseAsync.
                await _gattCharacteristic.WriteLongValueAsync(value).ConfigureAwait(false);
            }
            catch (Exception e)
            {

                Logger.Error(e, "Exception in WriteLongValueAsync : {0}", e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <inheritdoc />
        public async Task WriteLongValueAsync(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            // Delegates to the byte-array overload, which performs the connection check and
            // logging, so this method checks only for null.
            await WriteLongValueAsync(value.Data.ToArray()).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void EnableNotification(NotificationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableNotification({Uuid})");

            MustBeConnected();
            // The user callback is wrapped in a lambda so each server value reaches it as
            // NotificationEventArgs whose source is this characteristic. The flag is true here and
            // false in the WithoutCCCD variants.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.EnableNotification(a => CallbackMapper(a, callback), true), "EnableNotification");
        }

        /// <inheritdoc />
        public async Task EnableNotificationAsync(NotificationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableNotificationAsync({Uuid})");

            MustBeConnected();
            // Same mapping as EnableNotification, but awaited through ActionLogExceptionAsync.
            await ActionLogHelper.ActionLogExceptionAsync(() => _gattCharacteristic.EnableNotificationAsync(a => CallbackMapper(a, callback), true), "EnableNotificationAsync")
                                 .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void EnableNotificationWithoutCCCD(NotificationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            // Unlike the other subscribe logs, this one omits the Uuid.
            ApiLoggingHelpers.LogApiCall(Logger, $"EnableNotificationWithoutCCCD");

            MustBeConnected();
            // Identical to EnableNotification except that false is passed as the flag.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.EnableNotification(a => CallbackMapper(a, callback), false), "EnableNotificationWithoutCCCD");
        }

        /// <inheritdoc />
        public async Task EnableNotificationWithoutCCCDAsync(NotificationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableNotificationWithoutCCCDAsync");

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(
                                     () => _gattCharacteristic.EnableNotificationAsync(a => CallbackMapper(a, callback), false), "EnableNotificationWithoutCCCDAsync")
                                 .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void DisableNotification()
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"DisableNotification({Uuid})");

            // There is no connection check here. When disconnected the call does nothing and
            // raises no error, whereas the enable methods require a connection.
            if (IsConnected)
            {
                ActionLogHelper.ActionLogException(() => _gattCharacteristic.DisableNotification(), "DisableNotification");
            }
        }

        /// <inheritdoc />
        public async Task DisableNotificationAsync()
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"DisableNotificationAsync({Uuid})");

            if (IsConnected)
            {
                await ActionLogHelper.ActionLogExceptionAsync(() => _gattCharacteristic.DisableNotificationAsync(), "DisableNotificationAsync").
                                      ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public void EnableIndication(IndicationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableIndication({Uuid})");

            MustBeConnected();
            // Maps each server value to IndicationEventArgs, which also carries the
            // acknowledgement signal from the server event.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.EnableIndication(a => CallbackMapper(a, callback), true), "EnableIndication");
        }

        /// <inheritdoc />
        public async Task EnableIndicationAsync(IndicationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableIndicationAsync({Uuid})");

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(
                                     () => _gattCharacteristic.EnableIndicationAsync(a => CallbackMapper(a, callback), true), "EnableIndicationAsync")
                                 .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void EnableIndicationWithoutCCCD(IndicationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableIndicationWithoutCCCD");

            MustBeConnected();
            // Identical to EnableIndication except that false is passed as the flag.
            ActionLogHelper.ActionLogException(() => _gattCharacteristic.EnableIndication(a => CallbackMapper(a, callback), false), "EnableIndicationWithoutCCCD");
        }

        /// <inheritdoc />
        public async Task EnableIndicationWithoutCCCDAsync(IndicationCallback callback)
        {
            if (callback == null) { throw new ArgumentNullException(nameof(callback)); }

            ApiLoggingHelpers.LogApiCall(Logger, $"EnableIndicationWithoutCCCDAsync");

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(
                                     () => _gattCharacteristic.EnableIndicationAsync(a => CallbackMapper(a, callback), false), "EnableIndicationWithoutCCCDAsync")
                                 .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void DisableIndication()
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"DisableIndication({Uuid})");

            // Skipped silently when disconnected, matching DisableNotification.
            if (IsConnected)
            {
                ActionLogHelper.ActionLogException(() => _gattCharacteristic.DisableIndication(), "DisableIndication");
            }
        }

        /// <inheritdoc />
        public async Task DisableIndicationAsync()
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"DisableIndicationAsync({Uuid})");

            if (IsConnected)
            {
                await ActionLogHelper.ActionLogExceptionAsync(() => _gattCharacteristic.DisableIndicationAsync(), "DisableIndicationAsync")
                                     .ConfigureAwait(false);
            }
        }
        #endregion

        #region IEquatable<T> overrides

        /// <inheritdoc />
        public bool Equals(ICharacteristic other)
        {
            // Two wrappers are equal when their wrapped objects are equal, even if they are
            // different instances. Any other ICharacteristic implementation, or null, is never
            // equal.
            var gattCharacteristic = other as Characteristic;
            return gattCharacteristic != null && _gattCharacteristic.Equals(gattCharacteristic._gattCharacteristic);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact runtime type match is required; with a sealed class this admits only
            // Characteristic.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ICharacteristic) ((Characteristic) obj));
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Matches Equals by hashing the wrapped object. Since a fixup replaces that object,
            // the hash can change afterwards if the recreated object hashes differently.
            return _gattCharacteristic.GetHashCode();
        }

        /// <inheritdoc />
        public static bool operator ==(Characteristic left, Characteristic right)
        {
            // The static object.Equals returns true when both are null and false when only one is.
            // Otherwise it calls the virtual Equals above.
            return Equals(left, right);
        }

        /// <inheritdoc />
        public static bool operator !=(Characteristic left, Characteristic right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Keeps every descriptor when _enableAllDescriptors is set. Otherwise it drops only the
        /// one whose Uuid equals GattConsts.Uuids.CccdUuid.
        /// </summary>
        private bool DescriptorFilter(IBaseDescriptor descriptor)
        {
            return _enableAllDescriptors || descriptor.Uuid != GattConsts.Uuids.CccdUuid;
        }

        private void CallbackMapper(ServerValueEventArgs args, NotificationCallback callback)
        {
            // Copies the received value into a new array, so the event args do not share the
            // server event's storage.
            NotificationEventArgs eventArgs = new NotificationEventArgs(this, args.Value.ToArray());
            callback.Invoke(eventArgs);
        }

        private void CallbackMapper(ServerValueEventArgs args, IndicationCallback callback)
        {
            // Passes args.SignalIndicationAck through so the receiver of the callback can
            // acknowledge the indication.
            IndicationEventArgs eventArgs = new IndicationEventArgs(this, args.Value.ToArray(), args.SignalIndicationAck);
            callback.Invoke(eventArgs);
        }

        #endregion    

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Uuid.ToString();
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                // Disposes the wrapped object only on an explicit Dispose, not from a finalizer
                // path, and always before the base cleanup.
                _gattCharacteristic.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
