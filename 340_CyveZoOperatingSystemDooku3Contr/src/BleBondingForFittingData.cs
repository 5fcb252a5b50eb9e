/*
 * Holds one BLE bond record and converts it to and from a fixed byte layout in two versions.
 * Version 1 is 34 bytes: a 2-byte name length, the ASCII name in a 22-byte slot, a 2-byte device
 * type code, a 2-byte Id and an 8-byte address. Version 2 appends 8 bytes: a 6-byte serial number
 * slot and a 2-byte automatic-streaming flag, for 42 in total. FromBytes checks the length for the
 * requested version and then fills the fields through ReadBondVersion1/2. ToBytes writes the same
 * offsets in the same order, so the two must be changed together, as must the two device-type
 * switch tables. Multi-byte values use BitConverter's byte order, and serial numbers are held as
 * 10-digit zero-padded decimal strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    #region BleBondingForFittingData
    public class BleBondingForFittingData
    {
        #region Attributes
        /// <summary>
        /// Reading keeps at most 20 characters, because the 22-byte slot also holds the 2-byte
        /// length prefix.
        /// </summary>
        public String BondedDeviceName;
        public AccessoryType TypeOfDevice;
        public ushort Id;
        /// <summary>
        /// Reading always yields exactly 8 bytes, and ToBytes copies the whole array into the
        /// 8-byte slot at offset 26.
        /// </summary>
        public byte[] PublicAddress;

        /// <summary>
        /// Bonding of streaming accessories; SerialNumber
        /// </summary>
        public string SerialNumber = "";

        /// <summary>
        /// Bonding of streaming accessories; AutomaticStreaming
        /// </summary>
        public bool IsAutomaticStreamingEnabled;

        #region Size and offset
        /// <summary>
        /// 2 bytes of length prefix plus room for 20 name bytes.
        /// </summary>
        private const int MaxSizeOfBondingName = 22;
        private const int SizeOfTypeOfDevice = 2;
        private const int SizeOfId = 2;
        private const int SizeOfPublicAddress = 8;
        /// <summary>
        /// The layout reserves 6 bytes at offset 34, but reading takes only the first 5
        /// (ShowSizeOfSerialNumber), and only 4 of those reach the UInt32.
        /// </summary>
        private const int SizeOfSerialNumber = 6;
        private const int ShowSizeOfSerialNumber = 5;
        private const int SizeOfAutomaticStreaming = 2;
        
        /// <summary>
        /// 22 + 2 + 2 + 8 = 34 bytes; BondSize2 adds 6 + 2 for 42. FromBytes checks version 2
        /// against CurrentBondSize, which ToBytes never uses, so both constants must stay equal.
        /// </summary>
        public const int BondSize1 = 34;
        public const int BondSize2 = 42; // +8 bytes for Streaming part
        public const int CurrentBondSize = 42;// default number of bytes is 42
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Returns the bond data as a formatted string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // BitConverter.ToString throws on a null PublicAddress, so the address must be set
            // before this is called.
            return String.Format("Name: {0}, Id: {1}, AccessoryType: {2}, PublicAddress: {3}, SerialNumber: {4}, IsAutomaticStreamingEnabled: {5}",
                BondedDeviceName,
                Id,
                TypeOfDevice,
                BitConverter.ToString(PublicAddress),
                SerialNumber,
                IsAutomaticStreamingEnabled);
        }

        /// <summary>
        /// Read in version number for a Rational NRF bond.
        /// </summary>
        /// <param name="inputBytes"></param>
        /// <param name="version"></param>
        public void FromBytes(byte[] inputBytes, int version)
        {
            // The version selects the exact length that is accepted; a wrong length or version
            // throws NotSupportedException before any field is changed.
            switch (version)
            {
                case 1:
                    if (inputBytes.Length != BondSize1)
                    {
                        throw new NotSupportedException(string.Format("Number of bytes in this Bond has a wrong length: {0}, should have been: {1}", inputBytes.Length, BondSize1));
                    }
                    ReadBondVersion1(inputBytes);
                    break;
                case 2:
                    if (inputBytes.Length != CurrentBondSize)
                    {
                        throw new NotSupportedException(string.Format("Number of bytes in this Bond has a wrong length: {0}, should have been: {1}", inputBytes.Length, CurrentBondSize));
                    }
                    ReadBondVersion2(inputBytes);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Only version 1 and 2 of Bonds is supported (version '{0}' read)", version));
            }
        }

        /// <summary>
        /// Change the bond into its byte representation
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes(int version)
        {
            // Versions are checked before allocating, so the array below is always 34 or 42 bytes
            // and starts zero-filled.
            if (version < 1 || version > 2)
            {
                throw new NotSupportedException(string.Format("Only version 1 and 2 of Bonds is supported (version '{0}' read)", version));
            }

            // Offsets advance 0, 22, 24, 26, 34 and, for version 2 only, 40.
            short currentStartPosition = 0;
            int bondsSize = BondSize1;
            if (version == 2)
            {
                bondsSize = BondSize2;
            }
            var bytes = new byte[bondsSize];
            // The prefix stores the character count, which equals the ASCII byte count written
            // next.
            BitConverter.GetBytes(Convert.ToInt16(BondedDeviceName.Length)).CopyTo(bytes, currentStartPosition);
            // Encoding.ASCII writes '?' for characters outside ASCII, so such names do not read
            // back unchanged.
            Encoding.ASCII.GetBytes(BondedDeviceName).CopyTo(bytes, currentStartPosition + 2);
            // The whole 22-byte slot is skipped whatever the name length; unused bytes keep the
            // zeros of the new array.
            currentStartPosition += MaxSizeOfBondingName;
            BitConverter.GetBytes(FindCorrectTypeOfDevice(TypeOfDevice)).CopyTo(bytes, currentStartPosition);
            currentStartPosition += SizeOfTypeOfDevice;
            BitConverter.GetBytes(Id).CopyTo(bytes, currentStartPosition);
            currentStartPosition += SizeOfId;
            PublicAddress.CopyTo(bytes, currentStartPosition);
            currentStartPosition += SizeOfPublicAddress;

            // Only version 2 fills bytes 34 to 41; a version 1 array ends at offset 34.
            if (version == 2)
            {
                // A 10-digit serial gives a 5-byte array (4 bytes of UInt32 plus one zero),
                // filling offsets 34 to 38; offset 39 stays zero.
                this.convertSerialNumberToBytes(this.SerialNumber).CopyTo(bytes, currentStartPosition);
                currentStartPosition += SizeOfSerialNumber;
                // GetBytes(bool) yields a single byte (1 or 0) at offset 40, and offset 41 stays
                // zero. Traced back through convertIsAutomaticStreamingEnabled: bytes 01 00 read
                // as UInt16 1, not 0xff, so the flag reads back true.
                BitConverter.GetBytes(IsAutomaticStreamingEnabled).CopyTo(bytes, currentStartPosition);
            }
            return bytes;
        }

        private void ReadBondVersion1(byte[] inputBytes)
        {
            // Capping at 20 keeps the name inside bytes 2 to 21; a prefix of 25 still reads only
            // 20 characters and never reaches the type code at offset 22.
            ushort nameLength = BitConverter.ToUInt16(inputBytes, 0);
            if (nameLength > 20)
            {
                nameLength = 20;
            }

            // A zero prefix gives an empty name without reading any bytes.
            BondedDeviceName = nameLength == 0
                ? ""
                : Encoding.ASCII.GetString(inputBytes.Skip(2).Take(nameLength).ToArray());
            // Unknown codes do not throw; FindCorrectAccessoryType maps them to a default.
            TypeOfDevice = FindCorrectAccessoryType(BitConverter.ToUInt16(inputBytes, MaxSizeOfBondingName));
            Id = BitConverter.ToUInt16(inputBytes, 24);
            PublicAddress = inputBytes.Skip(26).Take(8).ToArray();
        }

        private void ReadBondVersion2(byte[] inputBytes)
        {
            // The first 34 bytes of version 2 have the same layout as version 1, so they are
            // parsed by the same code.
            this.ReadBondVersion1(inputBytes);
            // Five bytes from offset 34 are passed, but convertSerialNumber uses only the first
            // four.
            this.SerialNumber = this.convertSerialNumber(inputBytes.Skip(BondSize1).Take(ShowSizeOfSerialNumber).ToArray());
            // The flag is taken from offsets 40 and 41.
            this.IsAutomaticStreamingEnabled = this.convertIsAutomaticStreamingEnabled(inputBytes.Skip(40).Take(2).ToArray());
        }

        /// <summary>
        /// Converts the stored device type number to the accessory type.
        /// </summary>
        /// <param name="typeOfDevice"></param>
        /// <returns></returns>
        private AccessoryType FindCorrectAccessoryType(ushort typeOfDevice)
        {
            // Any code other than 1, 2 or 3 gives the same result as 0, so after reading an
            // unknown code cannot be told apart from code 0.
            switch (typeOfDevice)
            {
                case 0:
                    return AccessoryType.MuzartAGX0504;
                case 1:
                    return AccessoryType.MuzartAGX0506;
                case 2:
                    return AccessoryType.MuzartAGX0508;
                case 3:
                    return AccessoryType.MuzartAGX05010;
                default:
                    return AccessoryType.MuzartAGX0504;
            }
        }

        private ushort FindCorrectTypeOfDevice(AccessoryType accessoryType)
        {
            // This must stay the inverse of FindCorrectAccessoryType; any unlisted type is written
            // as 0 and reads back as MuzartAGX0504.
            switch (accessoryType)
            {
                case AccessoryType.MuzartAGX0504:
                    return 0;
                case AccessoryType.MuzartAGX0506:
                    return 1;
                case AccessoryType.MuzartAGX0508:
                    return 2;
                case AccessoryType.MuzartAGX05010:
                    return 3;
                default:
                    return 0;
            }

        }

        /// <summary>
        /// Converts the bytes from the FLASH (e.g. 0100000000) to the right serialNumber (= 0000000001)
        /// </summary>
        /// <param name="serialNumberBytes"></param>
        /// <returns></returns>
        private string convertSerialNumber(byte[] serialNumberBytes)
        {
            UInt32 serialNumberOut = 0;
            string serialNumberReadFromBytes = "";
            string serialNumberResult = "";

            // BitConverter.ToUInt32 reads the first 4 bytes, so the array must hold at least 4.
            serialNumberOut = BitConverter.ToUInt32(serialNumberBytes, 0);
            serialNumberReadFromBytes = serialNumberOut.ToString();

            // The decimal text is left-padded with zeros to 10 characters; a UInt32 has at most 10
            // digits, so nothing is cut. For example, 74565 becomes "0000074565".
            for (int i = 0; i < (10 - serialNumberReadFromBytes.Length); i++)
            {
                serialNumberResult += "0";
            }
            serialNumberResult += serialNumberOut.ToString();

            return serialNumberResult;
        }

        /// <summary>
        /// Converts UInt32 serialnr. to byte array.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private byte[] convertSerialNumberToBytes(String serialNumber)
        {
            // The array length is half the string length, so a 10-digit serial gives 5 bytes.
            byte[] result = new byte[serialNumber.Length / 2];
            byte[] bytesFromStrSerialNumber = new byte[serialNumber.Length / 2];

            // Convert.ToUInt32 parses the string as decimal and throws FormatException or
            // OverflowException for text that is not a UInt32; GetBytes then yields 4 bytes.
            bytesFromStrSerialNumber = BitConverter.GetBytes(Convert.ToUInt32(serialNumber));


            if (bytesFromStrSerialNumber.Length < result.Length)
            {
                result[bytesFromStrSerialNumber.Length] = 0x00;
            }

            // All 4 bytes are copied into result, so result must have at least 4 bytes, which
            // means a serial string of at least 8 characters.
            for (int i = 0; i < bytesFromStrSerialNumber.Length; i++)
            {
                result[i] = bytesFromStrSerialNumber[i];
            }

            // This runs on every version 2 ToBytes call and writes the bytes to the console.
            Console.WriteLine("  serialNumberBytes: " + result.ToHexString());

            return result;
        }

        /// <summary>
        /// Converts SerialNumber from the Apollo sensor flash (hex digits, last byte first) to the standard 10 digit SerialNumber.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public string ConvertAccessorySerialNumberFromApolloTerm(String serialNumber)
        {
            // The input is hex digit pairs, and the array is filled from the back, so the last
            // pair becomes byte 0. For example, "0000000001" gives [01,00,00,00,00]; on a
            // little-endian machine ToUInt32 of the first 4 bytes is 1, which becomes
            // "0000000001". Only the last four pairs of the string reach the number.
            byte[] apolloSensorFlashSerialNumber = new byte[serialNumber.Length / 2];
            int counter = apolloSensorFlashSerialNumber.Length - 1;
            UInt32 serialNumberOut = 0;
            string serialNumberReadFromBytes = "";

            for (int i = 0; i < serialNumber.Length; i += 2)
            {
                // Each two-character substring is parsed as base 16; two hex digits are at most
                // 255, so the byte conversion cannot overflow.
                apolloSensorFlashSerialNumber[counter--] = Convert.ToByte(Convert.ToInt16((serialNumber.Substring(i, 2)), 16));
            }
            serialNumberOut = 0;
            serialNumberOut = BitConverter.ToUInt32(apolloSensorFlashSerialNumber, 0);
            serialNumberReadFromBytes = "";
            serialNumberReadFromBytes = serialNumberOut.ToString();

            serialNumber = "";
            // This pads to 10 digits in the same way as convertSerialNumber.
            for (int i = 0; i < (10 - serialNumberReadFromBytes.Length); i++)
            {
                serialNumber += "0";
            }
            serialNumber += serialNumberReadFromBytes;
            return serialNumber;
        }

        /// <summary>
        /// Converts bytes from FLASH (e.g. FF) to right boolean for streaming enable.
        /// </summary>
        /// <param name="isAutomaticStreamingEnabledBytes"></param>
        /// <returns></returns>
        private Boolean convertIsAutomaticStreamingEnabled(byte[] isAutomaticStreamingEnabledBytes)
        {
            // The result is false only when bytes 40 and 41 read together as exactly 0x00FF (byte
            // 40 is FF and byte 41 is 00 on little-endian); every other value falls through.
            if (BitConverter.ToUInt16(isAutomaticStreamingEnabledBytes, 0) == 0xff) return false;
            // ToBoolean looks only at byte 40 and returns true for any nonzero byte.
            return BitConverter.ToBoolean(isAutomaticStreamingEnabledBytes, 0);
        }
        #endregion
    }
    #endregion
}
