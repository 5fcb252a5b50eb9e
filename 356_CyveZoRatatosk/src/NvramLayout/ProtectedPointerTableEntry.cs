using System;
using CyveZo.Ratatosk.Properties;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Models the structure of a single entry in a protected pointer table.
    /// A protected pointer table contains data read/write permissions for various areas
    /// of active read/write memory like NVRAM.
    /// Usage of this class is known from the Hardware Layout.  
    /// </summary>
    public class ProtectedPointerTableEntry : ProtectedPointerCollectionEntry
    {
        #region Static Fields

        /// <summary>
        /// One entry is a single 32-bit word: 8 bits of word count above a 24-bit address.
        /// </summary>
        public const int SizeInBytes = 4;

        /// <summary>
        /// The default is one word, which is 4 bytes of read length.
        /// </summary>
        private const int DefaultEntryReadLength = 1;
        private const string DefaultEntryName = "undefined";
        private const int DefaultEntryAddress = 0;

        #endregion

        /// <summary>
        /// The Address of the hardware description map.
        /// This address is relative to the first Layout item of the Description Map.
        /// </summary>
        private int _address;

        /// <summary>
        /// Gets or sets the number of Words (32-bits = 4 bytes) the <see cref="Address"/> points to and is allowed to be read out.
        /// This is in documentation referred to as the Protected Reads field.
        /// Why anyone would need to encode it like this when an <see cref="Address"/> takes only 24-bits will remain
        /// a secret for ever, but encoding it in this format allows access to areas in FLASH up to 0xFFFFFFFF bytes.
        /// </summary>
        /// <value>Number of integers (32-bits) that cannot be overwritten.</value>
        public byte Num32BitWords { get; set; }

        /// <summary>
        /// The Address of the hardware description map.
        /// This address is relative to the first Layout item of the Description Map.
        /// </summary>
        /// <value>The address.</value>
        /// <exception cref="System.ArgumentException">value</exception>
        public override int Address
        {
            get { return this._address; }
            set
            {
                if (value < 0)
                {
                    // The address must fit in the 24-bit field, 0 to 0xFFFFFF.
                    throw new ArgumentException(string.Format(Resources.SizeTooSmall, "0x000"), "value");
                }
                // Anything above 24 bits would spill into the word-count byte in ToBytes.
                if (value > 0x00FFFFFF)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooBig, "0xFFFFFF"), "value");
                }
                this._address = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedPointerTableEntry"/> class
        /// with the default name, address and read length.
        /// </summary>
        public ProtectedPointerTableEntry()
        {
            // Address is set first; the order does not matter here because none of the setters
            // depend on one another.
            Address = DefaultEntryAddress;
            Name = DefaultEntryName;
            Num32BitWords = DefaultEntryReadLength;
        }

        /// <summary>
        /// An <see cref="ProtectedPointerTableEntry"/> is encoded in a single
        /// block of _binary data_ used throughout the system on the IC's.
        /// This method creates a <see cref="ProtectedPointerTableEntry" /> from such a block.
        /// </summary>
        /// <returns>The ProtectedPointerTableEntry decoded from the block of _binary data_.</returns>
        public static ProtectedPointerTableEntry FromBytes(byte[] rawData)
        {
            if (rawData == null)
            {
                throw new ArgumentNullException("rawData", Resources.NullIsNotValid);
            }

            if (rawData.Length != SizeInBytes)
            {
                throw new ArgumentException(string.Format(Resources.LengthMismatch, SizeInBytes + " bytes"), "rawData");
            }

            // Swap the inbound upper and lower 16bits to align with
            // how the IC works.
            // (Is experienced as a bug that has not been fixed on the
            // ICs yet).
            var inboundData = ExConversions.SwapUpperAndLower16Bits(BitConverter.ToInt32(rawData, 0));

            // The top byte after unswapping is the word count; for example 0x02000010 gives 2
            // words (8 bytes) at address 0x10.
            var num32BitEncoded = (byte)(inboundData >> 24);
            // The mask keeps 24 bits, so the result always passes the Address setter check.
            var addressEncoded = inboundData & 0x00FFFFFF;

            var newEntry = new ProtectedPointerTableEntry()
            {
                Address = addressEncoded,
                Num32BitWords = num32BitEncoded
            };

            return newEntry;
        }

        /// <summary>
        /// Gets or sets the number of bytes the Address points to and is allowed to be read out. This is in documentation
        /// referred to as the Protected Reads field.
        /// </summary>
        /// <value>Number of bytes (32-bits) that cannot be overwritten.</value>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="value"/> is too big for this type.</exception>
        public override long ReadLengthInBytes
        {
            get
            {
                // Always a multiple of 4, from 0 to 1020.
                return this.Num32BitWords * 4;
            }

            set
            {
                // An oversized value is rejected before the byte cast. Values that are not multiples
                // of 4 are rounded down: 10 bytes becomes 2 words.
                if ((value / 4) > byte.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("ReadLengthInBytes");
                }

                // The range check above keeps the word count within the byte range, so the cast is exact.
                this.Num32BitWords = (byte)(value / 4);
            }
        }

        /// <summary>
        /// Converts a <see cref="ProtectedPointerTableEntry"/> into a block of _binary data_ that can
        /// be written as part of a hardware description map.
        /// This allows persisting or distributing a <see cref="ProtectedPointerTableEntry"/> from a C#
        /// object into a block of binary data.
        /// </summary>
        /// <returns>A block of memory containing the represented entry.</returns>
        public byte[] ToBytes()
        {
            // Swap the outbound data upper and lower 16 bits to align with
            // how the IC works (is experienced as a bug that is not fixed yet)
            var zwappedInteger = ExConversions.SwapUpperAndLower16Bits(this.Num32BitWords << 24 | this.Address);

            var data = BitConverter.GetBytes(zwappedInteger);

            return data;
        }
    }
}
