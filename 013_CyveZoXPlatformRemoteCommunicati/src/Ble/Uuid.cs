/*
 * Wraps a Guid as a BLE UUID and builds the full 128-bit value from a 16-bit short form by placing
 * it into the Bluetooth base UUID. Equality, hashing and the Guid operators all compare the
 * wrapped Guid; the string operators compare text instead.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// Generic
    /// </summary>
    [DebuggerDisplay("Uuid = {Value}")]
    public struct Uuid : IEquatable<Uuid>
    {
        public readonly Guid Value;

        private const string BluetoothBaseUuidMask = "{0:X8}-0000-1000-8000-00805F9B34FB";

        public Uuid(Guid value)
            : this()
        {
            Value = value;
        }

        public Uuid(UInt16 value)
            : this()
        {
            // X8 pads the value to eight uppercase hex digits in the first group, so 0x180D
            // becomes 0000180D-0000-1000-8000-00805F9B34FB.
            Value = Guid.Parse(string.Format(BluetoothBaseUuidMask, value));
        }

        public Uuid(Uuid from)
        {
            Value = from.Value;
        }

        /// <summary>
        /// Create a new uuid from a given string
        /// </summary>
        /// <param name="input">16 or 128 Bit Hex character format</param>
        /// <returns>A new Uuid</returns>
        public static Uuid Parse(string input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            // Input without a hyphen is read as short hex; input with a hyphen goes to Guid.Parse.
            if (input.IndexOf('-') == -1)
            {
                // Non-hex text throws FormatException, and values above uint.MaxValue throw
                // OverflowException.
                var result = uint.Parse(input, NumberStyles.HexNumber);

                if (result <= UInt16.MaxValue)
                    return new Uuid((UInt16)result);

                // For example, "12345" parses to 0x12345, which is 74565 and above 65535, so it
                // lands here.
                throw new InvalidOperationException("32Bit UUID format not supported");
            }

            return new Uuid(Guid.Parse(input));
        }

        public bool Equals(Uuid other)
        {
            return Value == other.Value;
        }

        public bool Equals(Guid other)
        {
            return Value == other;
        }

        public bool Equals(ushort other)
        {
            // Expands the short form first, so 0x180D equals a Uuid built from the full
            // base-derived Guid.
            return new Uuid(other).Equals(this);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed Uuid can match; a boxed Guid or ushort returns false even where the
            // typed overloads return true.
            return obj is Uuid && Equals((Uuid)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(Uuid left, Uuid right)
        {
            return left.Value == right.Value;
        }

        public static bool operator !=(Uuid left, Uuid right)
        {
            return left.Value != right.Value;
        }

        public static bool operator ==(Uuid left, Guid right)
        {
            return left.Value == right;
        }

        public static bool operator !=(Uuid left, Guid right)
        {
            return left.Value != right;
        }

        public static bool operator ==(Uuid left, string right)
        {
            // Compares with Guid's default lowercase hyphenated text, ignoring case, so braced
            // strings or short forms like "180D" never match.
            return left.ToString().Equals(right, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(Uuid left, string right)
        {
            return !left.ToString().Equals(right, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
