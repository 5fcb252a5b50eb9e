using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Nibelung.Domain
{
    /// <summary>
    /// Represents a typed 48-bit Bluetooth address.
    /// </summary>
    [DebuggerTypeProxy (typeof (AddressDebugView))]
    [CLSCompliant (true)]
    public class Address : AddressWithoutType, IComparable, IComparable<Address>, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Address"/> class.
        /// </summary>
        /// <param name="addressType">Type of the address.</param>
        /// <param name="address">The address.</param>
        public Address (AddressType addressType, System.Collections.Generic.IEnumerable<byte> address) : base (address)
        {
            // The type is stored as given. Nothing checks it against the top bits of the address
            // bytes, so a Random type may be paired with any bits.
            AddressType = addressType;
        }

        /// <summary>
        /// Creates an <see cref="Address"/> from another <see cref="Address"/>.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>An address of the same value and type as the argument.</returns>
        public static Address FromAddress (Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // ToByteArray returns a copy, so the new instance shares no array with the source.
            return new Address (address.AddressType, address.ToByteArray ());
        }

        /// <summary>
        /// Creates an <see cref="Address"/> from another <see cref="Address"/>, but with a new <see cref="AddressType"/>.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="newAddressType">The new address type.</param>
        /// <returns>An address of the same value as the provided address, but with a new address type.</returns>
        public static Address FromAddress (Address address, AddressType newAddressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            return new Address (newAddressType, address.ToByteArray ());
        }

        /// <summary>
        /// Creates an <see cref="Address"/> from a <see cref="AddressWithoutType"/>, with the provided <see cref="Nibelung.Domain.AddressType"/>.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="newAddressType">The new address type.</param>
        /// <returns>An address of the same value as the provided address, but with a specified address type.</returns>
        public static Address FromAddress (AddressWithoutType address, AddressType newAddressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            return new Address (newAddressType, address.ToByteArray ());
        }

        /// <summary>
        /// Parses a specified <paramref name="address"/> as an address of the specified type.
        /// Throws an exception if the argument is not in a valid format.
        /// </summary>
        /// <param name="address">The address to parse.</param>
        /// <param name="addressType">Type of the address.</param>
        /// <returns>An address of the specified type.</returns>
        public static Address Parse (string address, AddressType addressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // Spaces, dashes and colons are skipped and a non-hex character throws
            // FormatException. Text whose digit count is not twelve throws ArgumentException,
            // either here when the count is odd or in the base constructor. IsValidAddress is not
            // applied.
            byte[] bytes = AddressUtils.HexStringToByteArray (address);
            if (bytes == null)
            {
                throw new ArgumentException ("Not a valid hexadecimal string");
            }

            return new Address (addressType, bytes);
        }

        /// <summary>
        /// Attempts to parse a specified <paramref name="address"/> as an address of the specified type.
        /// Returns <c>null</c> if the argument is not in a valid format.
        /// </summary>
        /// <param name="address">The address to parse.</param>
        /// <param name="addressType">Type of the address.</param>
        /// <returns>An address of the specified type, or <c>null</c> if the address could not be parsed.</returns>
        public static Address TryParse (string address, AddressType addressType)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // The catch turns FormatException and the constructor's length ArgumentException into
            // a null result. Only a null argument still throws.
            try
            {
                byte[] bytes = AddressUtils.HexStringToByteArray (address);
                if (bytes != null)
                {
                    return new Address (addressType, bytes);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="AddressType"/> of this address object.
        /// </summary>
        public AddressType AddressType { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is a public address.
        /// </summary>
        /// <value><c>true</c> if this instance is a public address; otherwise, <c>false</c>.</value>
        public bool IsPublicAddress
        {
            [DebuggerStepThrough]
            get => AddressType == AddressType.PublicDeviceAddress ||
                   AddressType == AddressType.PublicIdentityAddress;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a public or random (static) address.
        /// </summary>
        /// <value><c>true</c> if this instance is a public or random (static) address; otherwise, <c>false</c>.</value>
        public bool IsPublicOrStaticRandomAddress
        {
            // The static check reads the top address bits and ignores AddressType.
            [DebuggerStepThrough]
            get => IsPublicAddress || IsStaticRandomAddress;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a private address.
        /// </summary>
        /// <value><c>true</c> if this instance is a private address; otherwise, <c>false</c>.</value>
        public bool IsPrivateAddress
        {
            // This is true for every address that is neither public-typed nor static random by its
            // bits.
            [DebuggerStepThrough]
            get => !IsPublicOrStaticRandomAddress;
        }

        protected bool Equals (Address other)
        {
            if (other == null)
            {
                return false;
            }

            // Same bytes with different address types are unequal.
            return AddressType == other.AddressType && base.Equals (other);
        }

        /// <inheritdoc />
        public override bool Equals (object obj)
        {
            if (ReferenceEquals (null, obj))
            {
                return false;
            }

            if (ReferenceEquals (this, obj))
            {
                return true;
            }

            // Only exact runtime types match. An AddressWithoutType never equals an Address with
            // the same bytes.
            if (obj.GetType () != GetType ())
            {
                return false;
            }

            return Equals ((Address) obj);
        }

        public static bool operator == (Address left, Address right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal before
            // calling the override.
            return Equals (left, right);
        }

        public static bool operator != (Address left, Address right)
        {
            return !Equals (left, right);
        }

        /// <inheritdoc />
        public override int GetHashCode ()
        {
            // The type is mixed in so that addresses differing only by type usually hash apart,
            // while equal addresses still hash the same.
            return base.GetHashCode () * 397 ^ (byte) AddressType;
        }

        /// <inheritdoc />
        public int CompareTo (Address other)
        {
            if (other == null)
            {
                throw new ArgumentNullException (nameof (other));
            }

            byte typeBits = (byte) AddressType;
            byte otherTypeBits = (byte) other.AddressType;

            // Shifting by two leaves the low two bits for the type. For type values 0 to 3,
            // addresses therefore order by value first and by type second. A 48-bit value shifted
            // by two still fits in a long.
            long combined = (AddressValue << 2) | typeBits;
            long otherCombined = (other.AddressValue << 2) | otherTypeBits;

            return combined.CompareTo (otherCombined);
        }

        /// <inheritdoc />
        public int CompareTo (object obj)
        {
            Address other = obj as Address;
            if (obj != null && other == null)
            {
                throw new ArgumentException ("Object must be of type Address");
            }

            // A null argument reaches CompareTo(Address) and throws ArgumentNullException. It does
            // not sort first.
            return CompareTo (other);
        }

        /// <inheritdoc />
        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException (nameof (info));
            }

            // These key names are the serialized contract. Whatever reads the data back must use
            // the same names.
            info.AddValue ("AddrType", (byte) AddressType);
            info.AddValue ("Addr", Address);
        }

        /// <inheritdoc />
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string ToString ()
        {
            return $"Address: {AddressBytesAsString ()} ({AddressType})";
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        internal class AddressDebugView
        {
            private readonly Address _address;

            public AddressDebugView (Address address)
            {
                _address = address;
            }

            public AddressType Type => _address.AddressType;

            public string Address => _address.AddressBytesAsString ();
        }
    }
}
