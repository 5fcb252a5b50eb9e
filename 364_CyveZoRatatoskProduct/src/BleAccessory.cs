/*
 * Holds one BLE accessory pairing record and converts it to and from a fixed 28-byte layout. The
 * layout is a status byte, a 16-byte IRK, a 7-byte address, a 2-byte diversifier, a security level
 * and a key length. GetBytes and the byte-array constructor are inverses, and Clone and Equals
 * both go through GetBytes. XML holds only the name and address, so an instance loaded from XML
 * starts Unpaired with zeroed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.Product
{
    public class BleAccessory : Accessory
    {
        public BlePairingStatus PairingStatus { get; set; }

        public byte[] IRK { get; private set; }

        /// <summary>
        /// Only the low seven bytes of this value are stored in the byte record.
        /// </summary>
        public Int64 BleAddress { get; protected set; }

        public byte[] Diversifier { get; private set; }

        public byte SecurityLevel { get; private set; }

        public byte KeyLength { get; private set; }

        /// <summary>
        /// Depends on the address as well as the status: a record with status Paired but address 0
        /// counts as not paired.
        /// </summary>
        public override bool IsPaired { get { return BleAddress != 0 && IsEnabled; } }
        public override bool IsEnabled { get { return isEnabled; } }

        /// <summary>
        /// Creates an empty-named entry with address 0, which is not paired.
        /// </summary>
        public BleAccessory() : this("", 0) { }
        public BleAccessory(string name) : this(name, 0) { }

        bool isEnabled = true;

        public BleAccessory(string name, Int64 address) : base(AccessoryType.BleAccessory)
        {
            Name = name;
            BleAddress = address;
            NetworkAddress.Clear();
            PairingStatus = BlePairingStatus.Unpaired;
            IRK = new byte[16];
            Diversifier = new byte[2] { 00, 00 };
            SecurityLevel = 0;
            KeyLength = 0;
        }
        /// <summary>
        /// Needs at least 28 bytes and ignores any extra. The offsets are 0 status, 1–16 IRK, 17–23
        /// address, 24–25 diversifier, 26 security level and 27 key length. A status byte other
        /// than 0x00, 0x01 or 0x11 throws.
        /// </summary>
        public BleAccessory(string name, byte[] info) : base(AccessoryType.BleAccessory)
        {
            Name = name;
            NetworkAddress.Clear();

            if (info == null || info.Length < 28)
            {
                throw new ProductException("Pairing info is not invalid ");
            }

            PairingStatus = DecodeBlePairingStatus(info[0]);
            IRK = new byte[16];
            Buffer.BlockCopy(info, 1, IRK, 0, 16);
            // The seven address bytes fill an eight-byte buffer whose top byte stays zero, so
            // BitConverter reads a value that fits in 56 bits.
            byte[] address = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            Buffer.BlockCopy(info, 17, address, 0, 7);
            BleAddress = BitConverter.ToInt64(address, 0);
            Diversifier = new byte[2];
            Buffer.BlockCopy(info, 24, Diversifier, 0, 2);
            SecurityLevel = info[26];
            KeyLength = info[27];
        }


        #region Implementation of ICloneable

        public override object Clone()
        {
            // Copies through GetBytes, so a clone of an unpaired entry gets an all-zero record
            // with status Unpaired and address 0.
            return new BleAccessory(this.Name, this.GetBytes()) { PairingAction = this.PairingAction, isEnabled = this.isEnabled };
        }

        #endregion
        #region Implement IEquatable

        /// <summary>
        /// Compares the serialized records. Two entries that are not paired, with the same name,
        /// are equal even if their other fields differ.
        /// </summary>
        public override bool Equals(Accessory other)
        {
            BleAccessory accessory = other as BleAccessory;
            return accessory != null
                && this.AccessoryType == accessory.AccessoryType
                && this.Name == accessory.Name
                && this.GetBytes().SequenceEqual(accessory.GetBytes());
        }

        #endregion

        #region IXmlable

        // <BleAccessory Name="xxx" BleAddress="xxx"/>

        public override XElement ToXElement()
        {
            // Only Name and BleAddress are written; status, IRK and key data are not stored.
            return new XElement("BleAccessory",
                new XAttribute("Name", Name),
                new XAttribute("BleAddress", BleAddress));
        }

        // <BleAccessory Name="xxx" BleAddress="xxx"/>
        static internal Accessory CreateInstance(XElement node)
        {
            // Fails if either attribute is missing, or if BleAddress is not a valid Int64 string.
            string name = node.Attribute("Name").Value;
            Int64 address = Int64.Parse(node.Attribute("BleAddress").Value);

            return new BleAccessory(name, address);
        }

        #endregion

        /// <summary>
        /// Resets every field to its unpaired default and clears the name, leaving IsPaired false.
        /// </summary>
        public override void UnPair()
        {
            PairingStatus = BlePairingStatus.Unpaired;
            PairingAction = AccessoryPairingAction.Unpair;
            IRK = new byte[16];
            BleAddress = 0;
            Diversifier = new byte[2] { 00, 00 };
            SecurityLevel = 0;
            KeyLength = 0;
            Name = string.Empty;
        }

        public override void Disable()
        {
            isEnabled = false;
            UnPair();
        }

        /// <summary>
        /// Only sets the flag. Data cleared by Disable is not restored.
        /// </summary>
        public virtual void Enable()
        {
            isEnabled = true;
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Writes the address in lowercase hexadecimal, padded to at least eight digits.
            return string.Format("{0} : {1:x8} ({2})", Name, BleAddress, IsBidrectional);
        }

        /// <summary>
        /// Convert to bytes.
        /// </summary>
        /// <returns>bytes</returns>
        public virtual byte[] GetBytes()
        {
            // Returns 28 zero bytes when not paired, which decode as status Unpaired with address
            // 0.
            if (!IsPaired)
            {
                return new byte[28];
            }

            var bytes = new List<byte> { EncodeBlePairingStatus(PairingStatus) };
            bytes.AddRange(IRK);
            // Takes the same seven low bytes the byte constructor reads, in BitConverter's byte
            // order, so the address round-trips.
            bytes.AddRange(BitConverter.GetBytes(BleAddress).Take(7));
            bytes.AddRange(Diversifier);
            bytes.Add(SecurityLevel);
            bytes.Add(KeyLength);
            return bytes.ToArray();
        }

        /// <summary>
        /// Maps 0x00, 0x01 and 0x11; any other byte throws ProductException.
        /// </summary>
        public static BlePairingStatus DecodeBlePairingStatus(byte data)
        {
            switch (data)
            {
                case 0x00: return BlePairingStatus.Unpaired;
                case 0x01: return BlePairingStatus.Paired;
                case 0x11: return BlePairingStatus.NewestPaired;
                default: throw new ProductException("Invalid byte ({0}) for pairing status", data);
            }
        }

        /// <summary>
        /// The inverse of DecodeBlePairingStatus; any other status value encodes as 0, the Unpaired
        /// byte.
        /// </summary>
        public static byte EncodeBlePairingStatus(BlePairingStatus status)
        {
            switch (status)
            {
                case BlePairingStatus.Unpaired: return 0x00;
                case BlePairingStatus.Paired: return 0x01;
                case BlePairingStatus.NewestPaired: return 0x11;
                default: return 0;
            }
        }
    }
}
