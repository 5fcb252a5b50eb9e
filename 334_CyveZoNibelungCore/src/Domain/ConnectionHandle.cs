/*
 * Represents a connection handle as an immutable 16-bit value that is valid only in the range 1 to
 * 0xEFF. A handle is built from a ushort or decoded from two little-endian bytes of a buffer, and
 * both checked paths throw for values outside that range. CreateCanBeZero is the one public way to
 * hold zero on purpose, and default(ConnectionHandle) also holds zero. Equality compares the raw
 * value, and IConvertible exposes it as a UInt16.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

#pragma warning disable CA1815 // Override equals and operator equals on value types

namespace CyveZo.Nibelung.Core.Domain
{
    /// <summary>
    ///     https://github.com/bluekitchen/btstack/blob/master/docs/profiles/gatt_service_client.md
    /// </summary>
    public readonly struct ConnectionHandle : IConvertible
    {
        /// <summary>
        /// A mutable static field with no initializer here, so it holds zero until some code
        /// assigns it.
        /// </summary>
        internal static ConnectionHandle DataEchoConnectionHandle;

        private readonly ushort _handle;

        public ushort Value
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [DebuggerStepThrough]

            get => _handle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ConnectionHandle(ushort value)
        {
            // Both zero and anything above 0xEFF throw; for example, 0x0EFF is accepted and 0x0F00
            // is rejected.
            if (!IsValid(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Connection handle must be in range 1 - 0XEFF");
            }

            _handle = value;
        }

        public ConnectionHandle(byte[] buffer, int index)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // Two bytes must remain from index before decoding.
            if (buffer.Length - index < 2)
            {
                throw new ArgumentException("Invalid buffer", nameof(buffer));
            }

            // The byte at index is the low byte, so {0x01, 0x0E} decodes to 0x0E01, which exceeds
            // 0xEFF and throws below.
            _handle = (ushort)((buffer[index + 1] << 8) | buffer[index]);

            if (!IsValid(_handle))
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "Connection handle must be in range 1 - 0XEFF");
            }
        }

        /// <summary>
        /// Omits the buffer checks, so a bad index throws an array index exception, but the decoded
        /// value still goes through the range-checked constructor.
        /// </summary>
        internal static ConnectionHandle UnsafeCreate(byte[] buffer, int index)
        {
            return new ConnectionHandle((ushort)((buffer[index + 1] << 8) | buffer[index]));
        }

        /// <summary>
        /// Zero returns the default struct without validation; every other value goes through the
        /// range check, so 0x0F00 still throws.
        /// </summary>
        public static ConnectionHandle CreateCanBeZero(ushort value)
        {
            return value == 0 ? new ConnectionHandle() : new ConnectionHandle(value);
        }

        /// <summary>
        /// The upper bound 0xEFF is inclusive.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValid(ushort value) => (value > 0) && (value <= 0xEFF);

        #region object & ==, != impl

        /// <summary>
        /// Handles compare by raw value only; unlike AttributeHandle, there are no ordering
        /// operators.
        /// </summary>
        public bool Equals(ConnectionHandle other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is ConnectionHandle h && Equals(h);
        }

        public override int GetHashCode()
        {
            return _handle.GetHashCode();
        }

        public static bool operator ==(ConnectionHandle left, ConnectionHandle right)
        {
            return left._handle == right._handle;
        }

        public static bool operator !=(ConnectionHandle left, ConnectionHandle right)
        {
            return left._handle != right._handle;
        }

        #endregion

        #region IConvertible

        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.UInt16;
        }

        /// <summary>
        /// Conversions to non-integer types and to byte, sbyte and short always throw, even for
        /// small values. ushort, int, uint, long and ulong return the raw value.
        /// </summary>
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        byte IConvertible.ToByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        short IConvertible.ToInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return _handle;
        }

        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return _handle;
        }

        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return _handle;
        }

        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return _handle;
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return _handle;
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        double IConvertible.ToDouble(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return _handle.ToString(provider);
        }

        /// <summary>
        /// Uses Convert.ChangeType on the raw ushort and ignores the provider, so the allowed
        /// target types follow the framework's rules for UInt16.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(_handle, conversionType);
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return _handle.ToString();
        }
    }
}

#pragma warning restore CA1815 // Override equals and operator equals on value types
