using System;
using System.Globalization;
using System.Linq;

namespace Nibelung.Domain
{
    /// <summary>
    /// A Bluetooth UUID of 16, 32 or 128 bits. 16- and 32-bit values are held as numbers and
    /// give their bytes least significant first; 128-bit values give theirs in text order.
    /// </summary>
    public abstract class Uuid : IEquatable<Uuid>
    {
        protected Uuid(int bitSize)
        {
            BitSize = bitSize;
        }

        public int BitSize { get; }

        public bool Is16Bit => BitSize == 16;

        public bool Is32Bit => BitSize == 32;

        public bool Is128Bit => BitSize == 128;

        public abstract byte[] ToByteArray();

        /// <summary>
        /// Creates a uuid from 4 hex digits (16 bit), 8 hex digits (32 bit) or a guid (128 bit).
        /// </summary>
        public static Uuid Create(string uuid)
        {
            if (uuid == null) throw new ArgumentNullException(nameof(uuid));

            var text = uuid.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            switch (text.Length)
            {
                case 4:
                    return new Uuid16(text);
                case 8:
                    return new Uuid32(text);
                default:
                    return new Uuid128(text);
            }
        }

        /// <summary>
        /// Creates a uuid from all of the bytes: 2, 4 or 16 of them.
        /// </summary>
        public static Uuid Create(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            return Create(data, 0, data.Length * 8);
        }

        /// <summary>
        /// Creates a 16- or 32-bit uuid from the bytes left after index.
        /// </summary>
        public static Uuid Create(byte[] data, int index)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            return Create(data, index, (data.Length - index) * 8);
        }

        public static Uuid Create(byte[] data, int index, int bitSize)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var length = bitSize / 8;
            if (index < 0 || data.Length - index < length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var bytes = data.Skip(index).Take(length).ToArray();
            switch (bitSize)
            {
                case 16:
                    return new Uuid16(bytes);
                case 32:
                    return new Uuid32(bytes);
                case 128:
                    return new Uuid128(bytes);
                default:
                    throw new ArgumentOutOfRangeException(nameof(bitSize), $"Invalid uuid size: {bitSize} bits");
            }
        }

        public bool Equals(Uuid other)
        {
            return !ReferenceEquals(other, null) && BitSize == other.BitSize && ToByteArray().SequenceEqual(other.ToByteArray());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Uuid);
        }

        public override int GetHashCode()
        {
            return ToByteArray().Aggregate(BitSize, (hash, b) => hash * 31 + b);
        }

        public static bool operator ==(Uuid left, Uuid right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Uuid left, Uuid right)
        {
            return !(left == right);
        }

        protected static uint ParseHex(string text, int digits)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            if (text.Length != digits)
            {
                throw new FormatException($"Expected {digits} hex digits: '{text}'");
            }

            return uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }

    public class Uuid16 : Uuid
    {
        public Uuid16(ushort value)
            : base(16)
        {
            Value = value;
        }

        public Uuid16(string value)
            : this((ushort)ParseHex(value, 4))
        {
        }

        public Uuid16(byte[] data)
            : this(BitConverter.ToUInt16(CheckLength(data, 2), 0))
        {
        }

        public ushort Value { get; }

        public override byte[] ToByteArray() => BitConverter.GetBytes(Value);

        public override string ToString() => Value.ToString("X4", CultureInfo.InvariantCulture);

        internal static byte[] CheckLength(byte[] data, int length)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Length != length) throw new ArgumentException($"Expected {length} bytes, got {data.Length}", nameof(data));
            return data;
        }
    }

    public class Uuid32 : Uuid
    {
        public Uuid32(uint value)
            : base(32)
        {
            Value = value;
        }

        public Uuid32(string value)
            : this(ParseHex(value, 8))
        {
        }

        /// <summary>
        /// The bytes in text order (most significant first), as the advertising lists give them.
        /// </summary>
        public Uuid32(byte[] data)
            : this(BitConverter.ToUInt32(Uuid16.CheckLength(data, 4).Reverse().ToArray(), 0))
        {
        }

        public uint Value { get; }

        public override byte[] ToByteArray() => BitConverter.GetBytes(Value).Reverse().ToArray();

        public override string ToString() => Value.ToString("X8", CultureInfo.InvariantCulture);
    }

    public class Uuid128 : Uuid
    {
        private readonly byte[] _bytes;

        public Uuid128(string value)
            : base(128)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            var hex = value.Trim().Trim('{', '}').Replace("-", "");
            if (hex.Length != 32)
            {
                throw new FormatException($"Invalid 128 bit uuid: '{value}'");
            }

            _bytes = Enumerable.Range(0, 16).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The 16 bytes in text order.
        /// </summary>
        public Uuid128(byte[] data)
            : base(128)
        {
            _bytes = Uuid16.CheckLength(data, 16).ToArray();
        }

        public override byte[] ToByteArray() => _bytes.ToArray();

        public override string ToString()
        {
            var hex = string.Concat(_bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
            return $"{hex.Substring(0, 8)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex.Substring(20)}";
        }
    }
}
