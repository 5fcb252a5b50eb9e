using System;
using System.Linq;
using System.Globalization;
using System.Diagnostics;

namespace CyveZo.XPlatform.Ble.Contracts {
    /// <summary>
    /// Wraps a Guid so that Bluetooth 16-bit short UUIDs and full 128-bit UUIDs compare as one
    /// value. default(Uuid) holds Guid.Empty.
    /// </summary>
    [DebuggerDisplay("Uuid = {Value}")]
    public struct Uuid : IEquatable<Uuid> {
        /// <summary>
        /// Actual UUID value
        /// </summary>
        public readonly Guid Value;

        /// <summary>
        /// The base Bluetooth UUID. 0xXXXX is replaced with the overload value constructor.
        /// </summary>
        const string BluetoothBaseUuidMask = "{0:X8}-0000-1000-8000-00805F9B34FB";

        /// <summary>
        /// Initialize a new Uuid instance given a Guid value.
        /// </summary>
        public Uuid(Guid value) {
            Value = value;
        }

        /// <summary>
        /// Initialize a new Uuid instance given a 16-bit value (0xXXXX).
        /// </summary>
        /// <returns>The new Uuid value.</returns>
        public Uuid(ushort value) {
            // A short value fills the first group of the base mask. For example, 0x180F becomes
            // 0000180F-0000-1000-8000-00805F9B34FB.
            this.Value = Guid.Parse(string.Format(System.Globalization.CultureInfo.InvariantCulture, BluetoothBaseUuidMask, value));
        }

        /// <summary>
        /// Practically just a copy constructor intended for use when implementing platform
        /// specific variants of this class using inheritance.
        /// </summary>
        public Uuid(Uuid from) {
            this.Value = from.Value;
        }

        /// <summary>
        /// Parses the value as either a 16, 32 (throws since we don't have a strong Uuid32 type) or full Guid Uuid.
        /// </summary>
        /// <param name="input">Input.</param>
        public static Uuid Parse(string input) {
            if(input == null) {
                throw new ArgumentNullException(nameof(input));
            }
            // Input with no dashes is read as bare hex, such as "180F". Anything with a dash goes
            // to Guid.Parse.
            if(input.IndexOf(value: '-') == -1) // if we don't have any dashes
            {
                // Non-hex input throws FormatException. Input that does not fit in a uint throws
                // OverflowException.
                uint asHex = uint.Parse(input, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Only values up to 0xFFFF are accepted. "1234ABCD" parses as hex but is rejected
                // below.
                if(asHex <= ushort.MaxValue) {
                    return new Uuid(value: (ushort) asHex);
                }
                else {
                    throw new InvalidOperationException(message: "32Bit UUID format not supported");
                }
            }
            else {
                return new Uuid(Guid.Parse(input));
            }
        }

        /// <summary>
        /// Sees if the current Uuid instance is equal to another Uuid instance
        /// </summary>
        /// <param name="other">The other Uuid instance</param>
        public bool Equals(Uuid other) {
            // Equality compares only the Guid, so a short and a long form of the same UUID are
            // equal.
            return Value == other.Value;
        }

        /// <summary>
        /// Sees if the current Uuid instance is equal to a Guid instance
        /// </summary>
        /// <param name="other">The Guid instance</param>
        public bool Equals(Guid other) {
            return Value == other;
        }

        /// <summary>
        /// Sees if the current Uuid instance is equal to a UInt16 instance
        /// </summary>
        /// <param name="other">The UInt16 instance</param>
        public bool Equals(ushort other) {
            // Expands the short value through the base mask first. So Equals((ushort)0x180F) is
            // true for 0000180F-0000-1000-8000-00805F9B34FB.
            Uuid asUuid = new Uuid(other);
            return asUuid.Equals(this);
        }

        /// <summary>
        /// Overrides the default equality operator
        /// </summary>
        /// <param name="obj">The Uuid instance being compared to</param>
        public override bool Equals(object obj) {
            if(obj == null) return false;

            // Only a boxed Uuid matches here. A boxed Guid or ushort returns false.
            if(obj is Uuid asUuid)
                return Equals(asUuid);

            return false;
        }

        /// <summary>
        /// Returns a hash code for the Uuid.
        /// </summary>
        /// <returns>A hash code for the Uuid.</returns>
        public override int GetHashCode() {
            // Hashes the Guid alone, which keeps it consistent with Equals.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Checks to see if two Uuid instances are equal to each other
        /// </summary>
        /// <param name="left">The left instance</param>
        /// <param name="right">The right instance</param>
        /// <returns></returns>
        public static bool operator ==(Uuid left, Uuid right) {
            return left.Value == right.Value;
        }

        /// <summary>
        /// Checks to see if two Uuid instances are not equal to each other
        /// </summary>
        /// <param name="left">The left instance</param>
        /// <param name="right">The right instance</param>
        /// <returns></returns>
        public static bool operator !=(Uuid left, Uuid right) {
            return left.Value != right.Value;
        }

        /// <summary>
        /// Checks to see if a Uuid and a Guid instance are equal
        /// </summary>
        /// <param name="left">The left (Uuid) instance</param>
        /// <param name="right">The right (Guid) instance</param>
        public static bool operator ==(Uuid left, Guid right) {
            return left.Value == right;
        }

        /// <summary>
        /// Checks to see if a Uuid and a Guid instance are not equal
        /// </summary>
        /// <param name="left">The left (Uuid) instance</param>
        /// <param name="right">The right (Guid) instance</param>
        public static bool operator !=(Uuid left, Guid right) {
            return left.Value != right;
        }

        /// <summary>
        /// Checks to see if a Uuid and a System.String instance are equal
        /// </summary>
        /// <param name="left">The left (Uuid) instance</param>
        /// <param name="right">The right (System.String) instance</param>
        public static bool operator ==(Uuid left, string right) {
            // Compares against the dashed Guid text, ignoring case. The short form "180F" is never
            // equal to it, and a null string gives false.
            return left.ToString().Equals(right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks to see if a Uuid and a System.String instance are not equal
        /// </summary>
        /// <param name="left">The left (Uuid) instance</param>
        /// <param name="right">The right (System.String) instance</param>
        public static bool operator !=(Uuid left, string right) {
            // A null string always counts as unequal.
            return !(left.ToString().Equals(right, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the current Uuid value as a string.
        /// </summary>
        /// <returns>The as string.</returns>
        public override string ToString() {
            // Always the full dashed Guid text, even for UUIDs built from a 16-bit value.
            return Value.ToString();
        }
    }
}
