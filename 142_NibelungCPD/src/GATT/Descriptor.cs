/*
 * Wraps a lower-level GATT descriptor behind the public descriptor interface and forwards its
 * reads and writes to it. Each value operation first runs MustBeConnected, then calls the wrapped
 * descriptor through ActionLogHelper with the operation name as a label. Results come back as
 * GattValue instances. Instances are created by Characteristic.Descriptors, and that class's fixup
 * calls FixupConnection here so the wrapped descriptor is swapped for a recreated one. Equality
 * and hashing follow the wrapped descriptor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using NLog;
using Nibelung.CPD.Device;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;
using AttributeHandle = CyveZo.Nibelung.Core.Domain.AttributeHandle;
using IBaseDescriptor = CyveZo.Nibelung.Communication.Base.GATT.IDescriptor;
using Uuid = Nibelung.Domain.Uuid;
using CyveZo.Nibelung.GATT;

namespace Nibelung.CPD.GATT
{
    internal sealed class Descriptor : GattEntity, IDescriptorEx, IDescriptor
    {
        #region Fields

        /// <summary>
        /// Not readonly because FixupConnectionInternal replaces it, so Handle, Uuid and all
        /// operations always use the latest recreated object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IBaseDescriptor _gattDescriptor;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly ActionLogHelper ActionLogHelper = new ActionLogHelper(Logger);

        #endregion

        #region IDescriptorEx Implementation

        /// <summary>
        /// Returns the wrapped descriptor only when T is exactly the base descriptor interface; for
        /// any other T it returns default(T), which is null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        T IDescriptorEx.GetByType<T>()
        {
            if (typeof(T) == typeof(IBaseDescriptor))
            {
                return _gattDescriptor as T;
            }

            return default(T);
        }

        /// <exclude />
        [EditorBrowsable(EditorBrowsableState.Never)]
        AttributeHandle IDescriptorEx.Handle
        {
            get { return _gattDescriptor.Handle; }
        }

        #endregion

        #region IDescriptor implementation

        /// <inheritdoc />
        public ICharacteristic Characteristic { get; }

        /// <inheritdoc />
        public object Tag { get; set; }

        /// <inheritdoc />
        public Uuid Uuid
        {
            get
            {
                return _gattDescriptor.Uuid;
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Null characteristic or gattDescriptor is rejected here, so the rest of the class can
        /// rely on both being set.
        /// </summary>
        public Descriptor(ICharacteristic characteristic, IBaseDescriptor gattDescriptor, IConnectionStatus connectionStatus) :
            base(connectionStatus)
        {
            Characteristic = characteristic ?? throw new ArgumentNullException(nameof(characteristic));
            _gattDescriptor = gattDescriptor ?? throw new ArgumentNullException(nameof(gattDescriptor));
        }

        #endregion

        #region IDescriptor Implementation

        /// <inheritdoc />
        public GattValue ReadValue()
        {
            MustBeConnected();
            // Uses the value-returning overload of ActionLogException, so the GattValue built
            // inside the lambda is what this method returns.
            return ActionLogHelper.ActionLogException(() =>
            {
                var data = _gattDescriptor.ReadValue();
                return new GattValue(data);
            }, "ReadValue");
        }

        /// <inheritdoc />
        public async Task<GattValue> ReadValueAsync()
        {
            MustBeConnected();
            // Only the raw read passes through the helper; the GattValue is built after the await
            // completes.
            var value = await ActionLogHelper.ActionLogExceptionAsync(() => _gattDescriptor.ReadValueAsync(), "ReadValueAsync").ConfigureAwait(false);
            return new GattValue(value);
        }

        /// <inheritdoc />
        public void WriteValue(byte[] value)
        {
            // The argument is checked before the connection, so a null value fails even while
            // disconnected.
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            ActionLogHelper.ActionLogException(() => _gattDescriptor.WriteValue(value), "WriteValue");
        }

        /// <inheritdoc />
        public async Task WriteValueAsync(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(() => _gattDescriptor.WriteValueAsync(value), "WriteValueAsync").ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void WriteValue(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            // Passes value.Data unchanged to the wrapped descriptor's write.
            ActionLogHelper.ActionLogException(() => _gattDescriptor.WriteValue(value.Data), "WriteValue");
        }

        /// <inheritdoc />
        public async Task WriteValueAsync(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(() => _gattDescriptor.WriteValueAsync(value.Data), "WriteValueAsync").ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void WriteValueWithoutResponse(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            // Same flow as WriteValue, but calls the wrapped descriptor's write-without-response.
            ActionLogHelper.ActionLogException(() => _gattDescriptor.WriteValueWithoutResponse(value), "WriteValueWithoutResponse");
        }

        /// <inheritdoc />
        public async Task WriteValueWithoutResponseAsync(byte[] value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(() => _gattDescriptor.WriteValueWithoutResponseAsync(value), "WriteValueWithoutResponseAsync")
                                 .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public void WriteValueWithoutResponse(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }
            MustBeConnected();
            ActionLogHelper.ActionLogException(() => _gattDescriptor.WriteValueWithoutResponse(value.Data), "WriteValueWithoutResponse");
        }

        /// <inheritdoc />
        public async Task WriteValueWithoutResponseAsync(GattValue value)
        {
            if (value == null) { throw new ArgumentNullException(nameof(value)); }

            MustBeConnected();
            await ActionLogHelper.ActionLogExceptionAsync(() => _gattDescriptor.WriteValueWithoutResponseAsync(value.Data), "WriteValueWithoutResponseAsync")
                                 .ConfigureAwait(false);
        }

        #endregion

        #region IEquatable<T> overrides

        /// <inheritdoc />
        public bool Equals(IDescriptor other)
        {
            // Equal only to another Descriptor whose wrapped object compares equal; any other
            // IDescriptor implementation, or null, gives false.
            var gattDescriptor = other as Descriptor;
            return gattDescriptor != null && _gattDescriptor.Equals(gattDescriptor._gattDescriptor);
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
            // Requires an exact runtime type match before casting, so the cast below cannot fail.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((IDescriptor)((Descriptor)obj));
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the wrapped descriptor to stay consistent with Equals; the value can change
            // after a fixup replaces it.
            return _gattDescriptor.GetHashCode();
        }

        /// <inheritdoc />
        public static bool operator ==(Descriptor left, Descriptor right)
        {
            // object.Equals handles the null cases first and then falls back to the virtual Equals
            // above.
            return Equals(left, right);
        }

        /// <inheritdoc />
        public static bool operator !=(Descriptor left, Descriptor right)
        {
            return !Equals(left, right);
        }

        #endregion

        #region GattEntity implementation

        protected override void FixupConnectionInternal(IConnectionStatus connectionStatus, IGattEntityFactory gattFactory)
        {
            base.FixupConnectionInternal(connectionStatus, gattFactory);

            // The base fixup runs first, then the wrapped descriptor is replaced with the
            // factory's recreated one.
            _gattDescriptor = gattFactory.RecreateDescriptor(_gattDescriptor);
        }

        #endregion 

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Reads Uuid from the current wrapped descriptor.
            return Uuid.ToString();
        }
    }
}
