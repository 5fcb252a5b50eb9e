using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    using CyveZo.XPlatform.HardwareExtensions;
    
    /// <summary>
    /// A network address is unique on a network and is used to adress packets to trancieve.
    /// </summary>
    public class NetworkAddress : FittingNetworkAddress, IEquatable<NetworkAddress>
    {
        /// <summary>
        /// One shared Random is used for all address generation.
        /// </summary>
        private static readonly Random Rand = new Random();
        /// <summary>
        /// Single-bit masks that QualityAccepted uses to test bit i % 8 of each byte.
        /// </summary>
        private static readonly byte[] BitPattern = new byte[] { 1, 2, 4, 8, 16, 32, 64, 128 };

        #region Public

        /// <summary>
        /// Gets the current address as a string where the internal representation is 4 bytes. 
        /// A valid addres does not end in FF ( - that is, it ends in [0-FE] ) since that  
        /// would corrupt multicast adressing. The Address is stored LSB like be, LSB like le
        /// meaning that bit x of byte y corresponds to bit y of byte x.
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// The invalidated address flag.
        /// </summary>
        public static readonly int InvalidatedAddress = -1;

        /// <summary>
        /// The cleared address flag.
        /// </summary>
        public static readonly int ClearedAddress = 0;

        /// <summary>
        /// Marks an error in an address. Should never happen
        /// </summary>
        public static readonly int ErrorInAddress = 0x55555555;

        #endregion Public

        #region Internal

        /// <summary>
        /// Creates a new NetworkAddress with the lower and upper 16 bits swapped.
        /// </summary>
        internal static NetworkAddress CreateAndSwapUpperLowerBits(uint address)
        {
            // Reorders the bytes of the unsigned value, reads them back as an int and then swaps
            // the 16-bit halves.
            return new NetworkAddress(SwapUpperAndLower16Bits(BitConverter.ToInt32(GetBytes(address), 0)));
        }

        #endregion Internal

        #region FittingNetworkAddress Members

        /// <summary>
        /// Gests the Protocol the address belongs to.
        /// </summary>
        public override Protocols Protocols => Protocols.I2C;

        /// <summary>
        /// Gets the address according to the bug fix swapping scheme. That is, LSB first. (instead of LSB first)         
        /// </summary>
        public int SwappedAddress { get { return BitConverter.ToInt32(GetBytes(Address), 0); } }

        /// <summary>
        /// Sets a new address.
        /// </summary>
        /// <param name="value">Address to set as 32 bit integer.</param>
        public void SetAddress(int value)
        {
            Address = value;
        }

        /// <summary>
        /// Clear address fields (e.g. sets all bytes to zero).
        /// </summary>
        public void Clear()
        {
            Address = ClearedAddress;
        }

        /// <summary>
        /// Marks an address as old.
        /// </summary>
        public void Invalidate()
        {
            Address = InvalidatedAddress;
        }

        #endregion FittingNetworkAddress Members
        
        #region Ctors

        /// <summary>
        /// Only needed for deserialization - do not call default ctor explicitly, it does not initialize the address on a 
        /// valid 32 bit number.
        /// </summary>
        public NetworkAddress()
        {            
        }

        /// <summary>
        /// Creates a NetworkAddress from a 32 bit address
        /// </summary>
        /// <param name="address">Address as a 32 bit number</param>
        public NetworkAddress(int address)
        {
            Address = address;
        }
        #endregion Ctors

        #region FittingNetworkAddress Implementation Methods

        /// <summary>
        /// Initializes this NetworkAddress to the specified FittingNetworkAddress.
        /// </summary>
        /// <param name="other"></param>
        /// <exception cref="ArgumentException"></exception>
        public override void SetFrom(FittingNetworkAddress other)
        {
            var anotherNetworkAddress = other as NetworkAddress;
            if (anotherNetworkAddress == null)
                throw new ArgumentException(@"Address must be a valid NetworkAddress", "other");

            Address = anotherNetworkAddress.Address;
        }
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns></returns>
        public override FittingNetworkAddress Clone()
        {
            return new NetworkAddress(Address);
        }

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<byte> GetBytes()
        {
            return BitConverter.GetBytes(Address);
        }
        /// <summary>
        /// Gets a value indicating whether the address is considered good or flagged as old. 
        /// </summary>
        /// <value>
        ///   <c>true</c> if the address is good; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAddressGood
        {
            // 0, -1 and 0x55555555 are flag values and never count as good addresses. Only the
            // flags are checked here; IsGoodNetworkAddress also applies the bit-quality rules.
            get { return Address != ClearedAddress && Address != InvalidatedAddress && Address != ErrorInAddress; }
        }

        #endregion FittingNetworkAddress Implementation Methods

        #region IFittingNetworkAddress Serialization
        /// <summary>
        /// Deserializes an element to an address
        /// </summary>
        /// <param name="element">Element to deserialize.</param>
        public static NetworkAddress Deserialize(XElement element)
        {
            if (element == null)
                throw new ArgumentNullException(@"element");

            var address = new NetworkAddress();
            // The stored text is hexadecimal without a prefix, matching the "x8" format written by
            // Serialize.
            address.SetAddress(int.Parse(element.GetAttributeWithCheck("Address").Value, NumberStyles.AllowHexSpecifier));
            return address;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Serialize address
        /// </summary>
        /// <param name="address">NetworkAddress to serialize</param>
        /// <returns>XmlNode</returns>
        public static XElement Serialize(NetworkAddress address)
        {
            if (address==null)
                throw new ArgumentNullException(@"address");

            // Always eight hex digits, for example an Address of 255 is written as "000000ff".
            var attribute = new XAttribute("Address", address.Address.ToString(@"x8"));
            return new XElement(@"NetworkAddress", attribute);
        }

        public override XElement ToXml()
        {
            return Serialize(this);
        }
        /// <summary>
        /// Gets a random pseudo byte in the range 0x0F-0xFE, without 0xAA and 0x55
        /// </summary>
        /// <returns></returns>
        private static byte GetRandom()
        {            
            byte candidate;
            do
            {                
                // Next's upper bound is exclusive, so the result lies in 0x0F..0xFE and is never
                // 0xFF.
                candidate = (byte)Rand.Next(0x0f, 0xff);
            } while (candidate == 0xAA || candidate == 0x55);

            return candidate;
        }

        /// <summary>
        /// Creates a byte array where the internal representation is reordered to be LSB first
        /// as i2c uses
        /// </summary>
        /// <param name="address">Address as a 32 bit unsigned integer.</param>
        /// <returns></returns>
        public static byte[] GetBytes(int address)
        {
#pragma warning disable 675
            var result = new byte[(uint)sizeof(int)];
#pragma warning restore
            var aByte = BitConverter.GetBytes(address);
            // Swaps bytes within each 16-bit half. For example, input bytes [a,b,c,d] come out as
            // [b,a,d,c].
            result[0] = aByte[1];
            result[1] = aByte[0];
            result[2] = aByte[3];
            result[3] = aByte[2];
            return result;
        }

        /// <summary>
        /// Interpret four sequential bytes in a byte array as an I2C network address
        /// and return as a native 32 bit signed integer. IE converts LSB-first representation into 
        /// MSB first.
        /// </summary>
        /// <param name="address">Byte array containing network address</param>
        /// <param name="offset">Offset into byte array from which to start converting</param>
        /// <returns></returns>
        public static int ToInt32(byte[] address, int offset)
        {
#pragma warning disable 675
            // Places address[offset+1] at 0, address[offset] at 1, address[offset+3] at 2 and
            // address[offset+2] at 3, reversing GetBytes(int). The caller must supply at least
            // four bytes from offset.
            var bytes = new byte[sizeof(int)] {0x00, address[offset], 0x00, 0x00};
#pragma warning restore
            bytes[0] = address[1 + offset];
            bytes[3] = address[2 + offset];
            bytes[2] = address[3 + offset];
            
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Check if a byte array (network address) fullfils all requirements of a valid address
        /// </summary>        
        private static bool QualityAccepted(IList<byte> address)
        {
            // The bits are walked LSB first within each byte. A run longer than four equal bits, a
            // zero count outside one third to two thirds of the bits, an odd last byte or a first
            // byte of 0xBC is rejected. Byte 3 is indexed directly, so the input must be at least
            // four bytes.
            var nConsequtives = 0;
            var previousBit = -1;
            var nZeroes = 0;
            var addressSize = address.Count*8;
            for (var i = 0; i < addressSize; i++)
            {
                var bit = (address[i/8] & BitPattern[i%8]) != 0 ? 1 : 0;
                if (bit == 0)
                    nZeroes++;

                if (bit == previousBit)
                {
                    nConsequtives++;
                    if (nConsequtives > 3)
                        return false; // no more than 3 consequtive bits the same
                }
                else
                    nConsequtives = 0;

                previousBit = bit;
            }
            
            // For 32 bits this allows between 10 and 21 zero bits.
            if (nZeroes > (2*addressSize/3) || nZeroes < (addressSize / 3))
                return false;

           
            // no ff in last byte
            if (address[3]%2 != 0)
                return false;

            // never allow starting with bc since that would produce illegal multicast addresses
            return address[0] != 0xbc;
        }

        /// <summary>
        /// Gets a value indicating whether the NetworkAddress meets certain criteria such as
        /// not being initialized, flagged, having quality etc.
        /// </summary>
        /// <param name="address">NetworkAddress to validate.</param>
        /// <returns>
        ///   <c>true</c> if this instance is good network address; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGoodNetworkAddress(NetworkAddress address)
        {
            if (address == null)
                throw new ArgumentNullException(@"address");

            return IsGoodNetworkAddress(address.Address);
        }

        /// <summary>
        /// Gets a value indicating whether the NetworkAddress meets certain criteria such as
        /// not being initialized, flagged, having quality etc.
        /// </summary>
        /// <param name="address">Address to validate</param>
        /// <returns>
        ///   <c>true</c> if this instance is good network address; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGoodNetworkAddress(int address)
        {
            if (address == ClearedAddress || address == InvalidatedAddress || address == ErrorInAddress)
                return false;

            // Uses the native byte order of the int, the same order CreateRandomNetWorkAddress
            // builds its candidate in.
            return QualityAccepted(BitConverter.GetBytes(address));
        }

        /// <summary>
        /// Creates a random network address in reverse bit order
        /// </summary>
        /// <returns></returns>
        public static NetworkAddress CreateRandomNetWorkAddress()
        {
            byte[] candidate;
            do
            {
                // The loop repeats until the quality rules pass, so the returned address always
                // satisfies QualityAccepted.
                candidate = new[] {GetRandom(), GetRandom(), GetRandom(), GetRandom()};
            } while (!QualityAccepted(candidate));

            return new NetworkAddress(BitConverter.ToInt32(candidate, 0));
        }

        /// <summary>
        /// Determines whether the specified NetworkAddress is equal to this instance.
        /// </summary>
        /// <param name="other">The other NetworkAddress to compare to this instance. NetworkAddress interface.</param>
        /// <returns>
        ///   <c>true</c> if the specified IFittingNetworkAddress is equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(NetworkAddress other)
        {
            if (other == null)
                return false;

            return Address == other.Address;
        }

        /// <summary>
        /// Determines whether the specified IFittingNetworkAddress is equal to this instance.
        /// </summary>
        /// <param name="other">The IFittingNetworkAddress to compare to this instance. Must be an
        /// instance of type NetworkAddress</param>
        /// <returns>
        ///   <c>true</c> if the specified IFittingNetworkAddress is equal; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(FittingNetworkAddress other)
        {
            var nAddress = other as NetworkAddress;
            return nAddress != null && Equals(nAddress);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {            
            return Address.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets a reverse swapped byte array
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private static byte[] GetBytes(uint address)
        {
#pragma warning disable 657
            var result = new byte[(uint)sizeof(int)];
#pragma warning restore
            var aByte = BitConverter.GetBytes(address);
            result[0] = aByte[1];
            result[1] = aByte[0];
            result[2] = aByte[3];
            result[3] = aByte[2];
            return result;
        }
        /// <summary>
        /// Swaps the upper and lower 16 bits of a 32 bit number.
        /// </summary>
        /// <param name="number">Number to swap</param>
        /// <returns></returns>
        public static int SwapUpperAndLower16Bits(int number)
        {
            int lower, upper;
            lower = number & 0xFFFF;
            upper = (number >> 16) & 0xFFFF;

            // For example, 0x12345678 becomes 0x56781234.
            return (int)((lower << 16) & (long)0xFFFF0000) | (upper & 0xFFFF);
        }
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with Equals, which compares Address alone.
            return Address;
        }
        #endregion Helpers
    }
}
