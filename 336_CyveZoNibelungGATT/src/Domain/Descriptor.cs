using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Nibelung.Domain;
using NLog;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.GATT.Domain
{
    /// <summary>
    /// Defines a C# wrapped instance of an actual Gatt Descriptor on a ble peripheral device.
    /// </summary>
    public class Descriptor : GattEntityBase, IDescriptor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAttController _attController;

        /// <summary>
        /// This interface should never be instantiated directly, instead use the InternalGattProtocol.CreateDescriptor methods.
        /// </summary>
        /// <param name="protocol">The underlying GATT protocol used to communicate.</param>
        /// <param name="attController">The underlying ATT controller used to get associated MTU size information.</param>
        /// <param name="handle">The handle, associated with this Descriptor.</param>
        /// <param name="uuid">The actual Gatt servicee Uuid.</param>
        protected internal Descriptor(IGattProtocol protocol, IAttController attController,
            AttributeHandle handle, Uuid uuid) : base(protocol, handle, uuid)
        {
            // Required up front because both read methods compare the first response length
            // against its MtuSize to detect a long value.
            _attController = attController ?? throw new ArgumentNullException(nameof(attController));

            // The guard skips building the arguments, including the name lookup, when debug
            // logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Instantiating GATT {0}(Uuid: {1} ({2}))", GetType().Name, TryGetKnownName(), Uuid);
            }
        }

        /// <summary>
        /// Reads the value of the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <returns>Returns the Descriptor value.</returns>
        public byte[] ReadValue()
        {
            Logger.Debug("ReadValue({0})", Handle);
            EnsureNotDisposed();

            var result = Protocol.ReadDescriptorValue(Handle);

            // A Read Response carries at most MTU minus one bytes, because one byte goes to the
            // opcode, so a full response may have been cut off. With an MTU of 23, a 22-byte
            // result triggers the long read, and a value exactly that long still costs one extra
            // request.
            if (result.Length == _attController.MtuSize - 1)
            {
                // Long value detected
                Logger.Debug("ReadValue({0}) - Long value detected", Handle);
                // The offset is the number of bytes already read, so the long read resumes where
                // the first response stopped, e.g. offset 22 for an MTU of 23.
                var remainingBytes = Protocol.ReadDescriptorLongValue(Handle, result.Length);

                result = PackingHelpers.Combine(result, remainingBytes);
            }

            return result;
        }

        /// <summary>
        /// Reads the value of the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <returns>Returns a Task that when awaited contains the Descriptor value.</returns>
        public async Task<byte[]> ReadValueAsync()
        {
            Logger.Debug("ReadValueAsync({0})", Handle);
            EnsureNotDisposed();

            var value = await Protocol.ReadDescriptorValueAsync(Handle);

            // Same truncation rule as ReadValue: a response of exactly MTU minus one bytes is
            // followed by a long read from that offset.
            if (value.Length == _attController.MtuSize - 1)
            {
                // Long value detected
                Logger.Debug("ReadValueAsync({0}) - Long value detected", Handle);
                var remainingBytes = await Protocol.ReadDescriptorLongValueAsync(Handle, value.Length);

                value = PackingHelpers.Combine(value, remainingBytes);
            }

            return value;
        }

        /// <summary>
        /// Writes a new value to the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device. 
        /// This method uses the Write request operation, so a write acknowledgement is expected from the device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void WriteValue(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            Protocol.WriteDescriptorValue(Handle, value);
        }

        /// <summary>
        /// Writes a new value to the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device. 
        /// This method uses the Write request operation, so a write acknowledgement is expected from the device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void WriteValue(IEnumerable<byte> value)
        {
            // Checked here rather than left to ToArray so the exception names this parameter.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Checked before ToArray so a disposed instance does not enumerate the caller's
            // sequence; the array overload checks again.
            EnsureNotDisposed();

            WriteValue(value.ToArray());
        }

        /// <summary>
        /// Writes a new value to the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device. 
        /// This method uses the Write request operation, so a write acknowledgement is expected from the device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <returns>Returns a tasks representing the action, so that a continuation can be chained if needed.</returns>
        public async Task WriteValueAsync(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            await Protocol.WriteDescriptorValueAsync(Handle, value);
        }

        /// <summary>
        /// Writes a new value to the Descriptor. The format of the value is totally up to the actual implementation of the peripheral device. 
        /// This method uses the Write request operation, so a write acknowledgement is expected from the device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <returns>Returns a tasks representing the action, so that a continuation can be chained if needed.</returns>
        public async Task WriteValueAsync(IEnumerable<byte> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            await WriteValueAsync(value.ToArray());
        }

        /// <summary>
        /// Writes a new value to the Descriptor without requesting a write acknowledgement from the device. 
        /// This means that the ATT command Write Command is sent.
        /// The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void WriteValueWithoutResponse(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            // No acknowledgement is awaited, so returning says nothing about whether the device
            // applied the value.
            Protocol.WriteDescriptorValueNoResponse(Handle, value);
        }

        /// <summary>
        /// Writes a new value to the Descriptor without requesting a write acknowledgement from the device. 
        /// This means that the ATT command Write Command is sent.
        /// The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void WriteValueWithoutResponse(IEnumerable<byte> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            WriteValueWithoutResponse(value.ToArray());
        }

        /// <summary>
        /// Writes a new value to the Descriptor without requesting a write acknowledgement from the device. 
        /// This means that the ATT command Write Command is sent.
        /// The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <returns>Returns a tasks representing the action, so that a continuation can be chained if needed.</returns>
        public async Task WriteValueWithoutResponseAsync(byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            await Protocol.WriteDescriptorValueNoResponseAsync(Handle, value);
        }

        /// <summary>
        /// Writes a new value to the Descriptor without requesting a write acknowledgement from the device. 
        /// This means that the ATT command Write Command is sent.
        /// The format of the value is totally up to the actual implementation of the peripheral device.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <returns>Returns a tasks representing the action, so that a continuation can be chained if needed.</returns>
        public async Task WriteValueWithoutResponseAsync(IEnumerable<byte> value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            EnsureNotDisposed();

            await WriteValueWithoutResponseAsync(value.ToArray());
        }

        #region Overrides of GattEntityBase

        /// <inheritdoc />
        public bool Equals(IDescriptor other)
        {
            // Accepts any Descriptor, including subclasses, whereas Equals(object) also requires
            // identical runtime types.
            return other is Descriptor descriptor && Equals(descriptor);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(Descriptor other)
        {
            // This == resolves to the operator below, which goes through object.Equals and returns
            // for a null without calling back here, so there is no recursion.
            if (other == null)
            {
                return false;
            }

            // Identity is the Uuid plus the Handle. The protocol and ATT controller take no part,
            // so wrappers built over different connections with the same values compare equal.
            return Uuid == other.Uuid && Handle == other.Handle;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Descriptor) obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.  This hash code can be used to determine unicity in a <see cref="T:System.Collections.Generic.List`1" />, for example.
        /// </summary>
        /// <returns>
        /// A hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, so equal descriptors hash alike;
            // unchecked lets the multiplication by 397 wrap instead of throwing in a checked
            // build.
            unchecked
            {
                return (Handle.GetHashCode() * 397) ^ (Uuid != null ? Uuid.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Returns whether the left <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" /> is equal to the right.
        /// </summary>
        /// <param name="left">The left <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" />.</param>
        /// <param name="right">The right <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" />.</param>
        /// <returns>A <see langword="bool" />.</returns>
        public static bool operator ==(Descriptor left, Descriptor right)
        {
            // With two arguments this binds to the static object.Equals: two nulls are equal, one
            // null is not, and otherwise the overridden Equals(object) decides.
            return Equals(left, right);
        }

        /// <summary>
        /// Returns whether the left <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" /> is not equal to the right.
        /// </summary>
        /// <param name="left">The left <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" />.</param>
        /// <param name="right">The right <see cref="T:CyveZo.Nibelung.GATT.Domain.Descriptor" />.</param>
        /// <returns>A <see langword="bool" />.</returns>
        public static bool operator !=(Descriptor left, Descriptor right)
        {
            return !Equals(left, right);
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Uuid: {TryGetKnownName()} ({Uuid}), Handle: {Handle}";
        }

        #endregion
    }
}
