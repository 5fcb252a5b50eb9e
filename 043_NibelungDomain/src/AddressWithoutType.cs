/*
 * Holds a 6-byte Bluetooth address that has no type attached. At construction it precomputes a
 * 48-bit integer value and the top two bits of the first byte, which ordering and the random and
 * private checks read. The parsers pass text through AddressUtils.HexStringToByteArray into the
 * byte constructor, whose length check rejects anything but 6 bytes. Equality and hashing work on
 * the byte sequence and ordering works on the integer value; the two agree because the value is
 * built from the same bytes in order. Address derives from this class and adds a type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Nibelung.Domain
{
    [CLSCompliant (true)]
    public class AddressWithoutType : IComparable<AddressWithoutType>, IComparable
    {
        private string _addressAsString;
        private readonly long _addrValue;
        private readonly byte _addrBits;
        /// <summary>
        /// ToByteArray hands out copies of this array, so callers cannot change the bytes held
        /// here.
        /// </summary>
        protected readonly byte[] Address;

        public AddressWithoutType (System.Collections.Generic.IEnumerable<byte> address)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // The sequence is copied into a fresh array before its length is checked, so a lazy
            // enumerable is read only once.
            Address = address.ToArray ();

            if (Address.Length != 6)
            {
                throw new ArgumentException ("Address must be exactly 6 bytes long", nameof (address));
            }

            long addrValue = 0;

            for (int i = 0; i < 6; i++)
            {
                // This is a big-endian fold, so the first byte ends up most significant:
                // 01-02-03-04-05-06 becomes 0x010203040506, which uses 48 of the long's bits.
                addrValue = addrValue << 8 | Address[i];
            }

            _addrValue = addrValue;
            // Keeps the two highest bits of the first byte, e.g. 0xC5 >> 6 = 3, for the random and
            // private address properties.
            _addrBits = (byte) (Address[0] >> 6);
        }

        public AddressWithoutType (Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            Address = address.ToByteArray ();

            // Takes the value the source address already computed instead of folding the bytes
            // again.
            _addrValue = address.AddressValue;
            _addrBits = (byte) (Address[0] >> 6);
        }

        public static AddressWithoutType Parse (string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // Null here means an odd digit count. Bad digits throw FormatException, and a digit
            // count other than 12 ends in the constructor's ArgumentException.
            byte[] bytes = AddressUtils.HexStringToByteArray (address);
            if (bytes == null)
            {
                throw new ArgumentException ("Not a valid address");
            }

            return new AddressWithoutType (bytes);
        }

        public static AddressWithoutType TryParse (string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            // Every exception from conversion or construction is swallowed, so malformed text,
            // including text of the wrong length, yields null.
            try
            {
                byte[] bytes = AddressUtils.HexStringToByteArray (address);
                if (bytes != null)
                {
                    return new AddressWithoutType (bytes);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        [DebuggerStepThrough]
        public static bool IsValidAddress (byte[] address)
        {
            // AddressUtils.IsValidAddress returns false for null, but this public entry throws
            // ArgumentNullException instead.
            if (address == null)
            {
                throw new ArgumentNullException (nameof (address));
            }

            return AddressUtils.IsValidAddress (address);
        }

        [DebuggerStepThrough]
        public bool IsValidAddress ()
        {
            return AddressUtils.IsValidAddress (Address);
        }

        public long AddressValue
        {
            [DebuggerStepThrough]
            get => _addrValue;
        }

        /// <summary>
        /// Reads the internal array directly, so an index outside 0 to 5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public byte this[int index]
        {
            [DebuggerStepThrough]
            get => Address[index];
        }

        [DebuggerStepThrough]
        public byte[] ToByteArray ()
        {
            return Address.ToArray ();
        }

        [DebuggerStepThrough]
        public string AddressBytesAsString ()
        {
            // BitConverter.ToString gives upper-case hyphen-separated pairs such as
            // "01-A2-FF-00-10-3C". The result is computed on the first call and cached in
            // _addressAsString.
            return _addressAsString ?? (_addressAsString = BitConverter.ToString (Address));
        }

        public bool IsStaticRandomAddress
        {
            // True when the top two bits of the first byte are 3, with two specific values
            // excluded.
            [DebuggerStepThrough]
            get => _addrBits == 3 && _addrValue != 0x300000000000 && _addrValue != 0x3FFFFFFFFFFF;
        }

        public bool IsNonResolvablePrivateAddress
        {
            [DebuggerStepThrough]
            get => _addrBits == 0 && _addrValue != 0x000000000000 && _addrValue != 0x0FFFFFFFFFFF;
        }

        public bool IsResolvablePrivateAddress
        {
            [DebuggerStepThrough]
            get => _addrBits == 1 && _addrValue != 0x200000000000 && _addrValue != 0x2FFFFFFFFFFF;
        }

        public bool IsLocalAddress
        {
            // Bit 1 of the first byte decides local versus global: a first byte of 0x02 makes the
            // address local, and IsGlobalAddress is the exact negation of this test.
            [DebuggerStepThrough]
            get => (Address[0] & 0x2) == 0x2;
        }

        public bool IsGlobalAddress
        {
            [DebuggerStepThrough]
            get => (Address[0] & 0x2) == 0x0;
        }

        public bool IsUnicastAddress
        {
            // Bit 0 of the first byte decides unicast versus multicast, and IsMulticastAddress is
            // the negation of this test.
            [DebuggerStepThrough]
            get => (Address[0] & 0x1) == 0x0;
        }

        public bool IsMulticastAddress
        {
            [DebuggerStepThrough]
            get => (Address[0] & 0x1) == 0x1;
        }

        public byte[] OUI
        {
            // The first three bytes are returned only for global addresses; local addresses give
            // null.
            [DebuggerStepThrough]
            get => IsGlobalAddress ? Address.Take (3).ToArray () : null;
        }

        public static implicit operator string (AddressWithoutType address)
        {
            if (address == null)
            {
                return null;
            }

            return address.AddressBytesAsString ();
        }

        protected bool Equals (AddressWithoutType other)
        {
            if (other == null)
            {
                return false;
            }

            return Address.SequenceEqual (other.Address);
        }

        /// <inheritdoc />
        public override bool Equals (object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals (this, obj))
            {
                return true;
            }

            // The runtime types must match exactly, so an AddressWithoutType never equals an
            // Address with the same bytes, and equality stays symmetric between the two classes.
            if (obj.GetType () != GetType ())
            {
                return false;
            }

            return Equals ((AddressWithoutType) obj);
        }

        public static bool operator == (AddressWithoutType left, AddressWithoutType right)
        {
            // The static object.Equals handles null on either side, returning true for two nulls,
            // and then calls the virtual Equals(object).
            return Equals (left, right);
        }

        public static bool operator != (AddressWithoutType left, AddressWithoutType right)
        {
            return !Equals (left, right);
        }

        /// <inheritdoc />
        public override int GetHashCode ()
        {
            int hc = 0;

            foreach (byte b in Address)
            {
                // Each byte is folded in order, matching the byte-sequence equality:
                // 00-00-00-00-00-01 hashes to 1.
                hc = (hc * 397) ^ b;
            }

            return hc;
        }

        /// <inheritdoc />
        public int CompareTo (AddressWithoutType other)
        {
            if (other == null)
            {
                throw new ArgumentNullException (nameof (other));
            }

            long thisValue = AddressValue;
            long otherValue = other.AddressValue;

            // Ordering follows the 48-bit value, so addresses sort by their first byte, then by
            // the second, and so on.
            return thisValue.CompareTo (otherValue);
        }

        /// <inheritdoc />
        public int CompareTo (object obj)
        {
            AddressWithoutType other = obj as AddressWithoutType;
            // A null object goes on to CompareTo(AddressWithoutType) and throws
            // ArgumentNullException there; an object of any other type throws ArgumentException.
            if (obj != null && other == null)
            {
                throw new ArgumentException ("Object must be of type AddressWithoutType");
            }

            return CompareTo (other);
        }

        public string Dump ()
        {
            StringBuilder sb = new StringBuilder ();

            sb.AppendFormat ("Address : {0}{1}", AddressBytesAsString (), Environment.NewLine);
            sb.AppendFormat ("Value   : 0x{0:X}{1}", AddressValue, Environment.NewLine);
            sb.AppendFormat ("Bits    : 0x{0:X}{1}", _addrBits, Environment.NewLine);

            // OUI is null for local addresses, so it is formatted only for global ones.
            string ouiStr = IsGlobalAddress ? BitConverter.ToString (OUI) : "N/A";

            sb.AppendFormat ("OUI     : {0}{1}", ouiStr, Environment.NewLine);
            sb.AppendFormat ("IsValidAddress        : {0}{1}", IsValidAddress (), Environment.NewLine);
            sb.AppendFormat ("IsStaticRandomAddress : {0}{1}", IsStaticRandomAddress, Environment.NewLine);
            sb.AppendFormat ("IsLocalAddress        : {0}{1}", IsLocalAddress, Environment.NewLine);
            sb.AppendFormat ("IsGlobalAddress       : {0}{1}", IsGlobalAddress, Environment.NewLine);
            sb.AppendFormat ("IsUnicastAddress      : {0}{1}", IsUnicastAddress, Environment.NewLine);
            sb.AppendFormat ("IsMulticastAddress    : {0}{1}", IsMulticastAddress, Environment.NewLine);

            return sb.ToString ();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string ToString ()
        {
            return $"Address: {AddressBytesAsString ()}";
        }
    }
}
