using System;
using CyveZo.Ratatosk.Properties;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Models the structure of a single entry in an extended protected pointer table.
    /// A protected pointer table contains data read/write permissions for various areas
    /// of active read/write memory like NVRAM.
    /// Usage of this class is known from the Hardware Layout.
    /// </summary>
    public class ExtendedProtectedPointerTableEntry : ProtectedPointerCollectionEntry
    {
        /// <summary>
        /// Gets the size in bytes of the extended pointer table entry as it will be represented in bytes.
        /// The sub parts of the entry is an address and a pointer as unsigned 32-bit integers and thus
        /// totalling a maximum of 8 bytes entry size.
        /// </summary>
        public const int SizeInBytes = 8;

        /// <summary>
        /// The default read length is 8 bytes, the size of one entry.
        /// </summary>
        private const int DefaultEntryReadLength = SizeInBytes;
        private const string DefaultEntryName = "undefined";
        private const int DefaultEntryAddress = 0;

        private long _readLengthInBytes;

        /// <summary>
        /// The number of bytes the Address points to and is allowed to be read out. This is in documentation
        /// referred to as the Protected Reads field.
        /// </summary>
        /// <value>Number of bytes (32-bits) that cannot be overwritten.</value>
        public override long ReadLengthInBytes
        {
            get
            {
                return this._readLengthInBytes;
            }

            set
            {
                // The range is limited to what fits in an unsigned 32-bit field in the 8-byte
                // encoding, from 0 to 0xFFFFFFFF.
                if (value < 0 || value > UInt32.MaxValue)
                    throw new ArgumentOutOfRangeException("ReadLengthInBytes",
                                                          string.Format(
                                                                        "The ReadLengthInBytes value ({0}) is either negative or larger than 0xFFFFFFFF.",
                                                                        value));
                this._readLengthInBytes = value;
            }
        }

        /// <summary>
        /// Name is set so that the base rule requiring a non-blank name holds from construction;
        /// this first assignment raises no event because no handler exists yet.
        /// </summary>
        public ExtendedProtectedPointerTableEntry()
        {
            Address = DefaultEntryAddress;
            Name = DefaultEntryName;
            ReadLengthInBytes = DefaultEntryReadLength;
        }

        public static ExtendedProtectedPointerTableEntry FromBytes(byte[] rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData", Resources.NullIsNotValid);
            }

            if (rawData.Length != SizeInBytes)
            {
                throw new ArgumentException(string.Format(Resources.LengthMismatch, SizeInBytes + " bytes"), "rawData");
            }

            // Layout in little-endian order on typical hosts: bytes 0-3 hold Address as a signed
            // int, bytes 4-7 hold the read length as unsigned. A negative Address in the raw data
            // makes the base setter throw.
            var newEntry = new ExtendedProtectedPointerTableEntry()
                {
                    Address = BitConverter.ToInt32(rawData, 0),
                    ReadLengthInBytes = BitConverter.ToUInt32(rawData, 4)
                };

            return newEntry;
        }

        public byte[] ToBytes()
        {
            // The unchecked cast keeps the low 32 bits, so a length of 0xFFFFFFFF is written as
            // the bytes FF FF FF FF and reads back as 4294967295.
            var data =
                BitConverter.GetBytes(this.Address).Concat(BitConverter.GetBytes(unchecked((int)this.ReadLengthInBytes))).
                    ToArray();

            return data;
        }
    }
}
