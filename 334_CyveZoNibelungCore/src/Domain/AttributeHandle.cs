/*
 * Represents a 16-bit attribute handle as an immutable value in the range 1 to 0xFFFF, where zero
 * is invalid. A handle is built from a ushort or decoded from two little-endian bytes of a buffer,
 * and both paths reject zero. Handles can be stepped up or down by one with overflow checks,
 * compared and ordered by their raw value, and converted through IConvertible to wider integer
 * types. default(AttributeHandle) skips the constructor and so holds zero.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

#pragma warning disable CA1815 // Override equals and operator equals on value types

namespace CyveZo.Nibelung.Core.Domain
{
    public readonly struct AttributeHandle : IConvertible, IComparable<AttributeHandle>, IComparable
    {
        /// <summary>
        /// The lowest and highest values a handle can hold; zero is excluded by the constructor.
        /// </summary>
        public static readonly AttributeHandle MinHandle = new AttributeHandle(0x0001);
        public static readonly AttributeHandle MaxHandle = new AttributeHandle(0xFFFF);

        private readonly ushort _handle;

        public ushort Value
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [DebuggerStepThrough]

            get => _handle;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AttributeHandle(ushort value)
        {
            // Only zero is rejected; every other ushort value up to 0xFFFF is a valid handle.
            if (value == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "Attribute Handle cannot be 0");
            }

            _handle = value;
        }

        public AttributeHandle(byte[] buffer, int index)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // At least two bytes must remain from index; for example, a 5-byte buffer accepts
            // index 3 but not index 4.
            if (buffer.Length - index < 2)
            {
                throw new ArgumentException("Invalid buffer", nameof(buffer));
            }

            // Little-endian decode: the byte at index is the low byte and the next one is the high
            // byte, so {0x34, 0x12} yields 0x1234.
            _handle = (ushort)((buffer[index + 1] << 8) | buffer[index]);

            if (!IsValid(_handle))
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "Attribute Handle cannot be 0");
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static AttributeHandle UnsafeCreate(byte[] buffer, int index)
        {
            // Skips the null, index and length checks of the buffer constructor, so a bad index
            // surfaces as an array index exception; the ushort constructor still rejects a decoded
            // zero.
            return new AttributeHandle((ushort)((buffer[index + 1] << 8) | buffer[index]));
        }

        /// <summary>
        /// Adds one to handle.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Attribute Handle value overflow</exception>
        public AttributeHandle AddOneHandle()
        {
            // The addition is done in int, so 0xFFFF + 1 becomes 0x10000 and is caught below
            // instead of wrapping to zero.
            var newValue = _handle + 1;

            if (newValue > 0XFFFF)
            {
                throw new InvalidOperationException("Attribute Handle value overflow");
            }

            return new AttributeHandle((ushort)newValue);
        }

        /// <summary>
        /// Subtracts one from handle.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">Attribute Handle must be positive</exception>
        public AttributeHandle SubOneHandle()
        {
            // Computed in int, so stepping down from 1 gives 0 and throws instead of producing an
            // invalid handle.
            var newValue = _handle - 1;

            if (newValue < 1)
            {
                throw new InvalidOperationException("Attribute Handle must be positive");
            }

            return new AttributeHandle((ushort)newValue);
        }

        /// <summary>
        /// A value is valid exactly when it is non-zero; the same test guards the buffer
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValid(ushort value) => value != 0;

        #region object & ==, != impl

        /// <summary>
        /// Equality and all the ordering operators compare the raw ushort value.
        /// </summary>
        public bool Equals(AttributeHandle other)
        {
            return _handle == other._handle;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is AttributeHandle h && Equals(h);
        }

        public override int GetHashCode()
        {
            return _handle.GetHashCode();
        }

        /// <summary>
        /// Increments through AddOneHandle, so ++ on MaxHandle throws InvalidOperationException.
        /// </summary>
        public static AttributeHandle operator ++(AttributeHandle handle)
        {
            return handle.AddOneHandle();
        }

        public static bool operator ==(AttributeHandle left, AttributeHandle right)
        {
            return left._handle == right._handle;
        }

        public static bool operator !=(AttributeHandle left, AttributeHandle right)
        {
            return left._handle != right._handle;
        }

        public static bool operator >(AttributeHandle left, AttributeHandle right)
        {
            return left._handle > right._handle;
        }

        public static bool operator <(AttributeHandle left, AttributeHandle right)
        {
            return left._handle < right._handle;
        }

        public static bool operator >=(AttributeHandle left, AttributeHandle right)
        {
            return left._handle >= right._handle;
        }

        public static bool operator <=(AttributeHandle left, AttributeHandle right)
        {
            return left._handle <= right._handle;
        }

        #endregion

        #region IConvertible

        /// <summary>
        /// Reports UInt16, so code that goes through IConvertible treats the handle as its
        /// underlying ushort.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.UInt16;
        }

        /// <summary>
        /// Conversions to bool, char, DateTime, the floating-point and decimal types, and the
        /// narrower byte, sbyte and short types always throw, even when the value would fit. Only
        /// ushort, int, uint, long and ulong succeed.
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

        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // Delegates to Convert.ChangeType on the raw ushort, so the allowed target types
            // follow the framework's rules for UInt16; the provider argument is not passed on.
            return Convert.ChangeType(_handle, conversionType);
        }

        #endregion

        public int CompareTo(AttributeHandle other)
        {
            return Value.CompareTo(other.Value);
        }

        /// <summary>
        /// Any non-null object that is not an AttributeHandle is rejected with ArgumentException
        /// before the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null && !(obj is AttributeHandle))
            {
                throw new ArgumentException("Object must be of type AttributeHandle");
            }

            return CompareTo((AttributeHandle)obj);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return _handle.ToString();
        }
    }
}

#pragma warning restore CA1815 // Override equals and operator equals on value types
