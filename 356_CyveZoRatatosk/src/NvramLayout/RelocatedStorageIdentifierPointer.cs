/*
 * Holds a six-byte pointer record at NVRAM address 0, a two-byte checksum followed by a four-byte
 * pointer, which locates the relocated storage identifier. The Pointer setter writes the value and
 * then refreshes the checksum over those four bytes. Both static FastRead overloads check that
 * same rule when they read the record straight from a channel or a memory block image, without
 * building an item.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;

using NLog;

namespace CyveZo.Ratatosk.NvramLayout
{
    [SystemLayoutItem]
    public class RelocatedStorageIdentifierPointer : FixedSizeLayoutItem
    {
        // Raw format:
        // Checksum: 2 bytes
        // Pointer: 4 bytes

        #region Constants


        private const int PointerSize = 4;
        private const int Start = 0;
        private const short FullSize = PointerSize + 2;
        private const string FixedName = "RelocatedStorageIdentifierPointer";
        private const int ChecksumOffset = 0;
        /// <summary>
        /// The pointer starts right after the two checksum bytes, giving offsets 0-1 for the
        /// checksum and 2-5 for the pointer.
        /// </summary>
        private const int PointerOffset = ChecksumOffset + sizeof(short);

        #endregion

        #region Properties

        /// <summary>
        ///   Gets / sets the pointer.
        /// </summary>
        [ReadOnly(true)]
        public int Pointer
        {
            get => BitConverter.ToInt32(GetRange(PointerOffset, PointerSize), 0);
            // Setting 0x100, for example, stores its four BitConverter bytes at offsets 2-5 and
            // then the CRC of exactly those four bytes at offsets 0-1. This keeps the record
            // consistent with what FastRead validates.
            set
            {
                // Set Pointer
                SetRange(PointerOffset, BitConverter.GetBytes(value));

                // Set Crc
                short crc = LayoutItem.CalculateCrc(BitConverter.GetBytes(value));
                Checksum = crc;
            }
        }

        protected override bool UsesMd5AsCrc => true;

        /// <summary>
        /// Private, so the checksum changes only through the Pointer setter and cannot drift from
        /// the stored pointer.
        /// </summary>
        private short Checksum
        {
            get => GetInt16(ChecksumOffset);
            set => SetData(ChecksumOffset, value);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new (default) instance of the <see cref="RelocatedStorageIdentifierPointer"/> class.
        /// </summary>
        public RelocatedStorageIdentifierPointer()
            : base(FixedName, Start, FullSize, true)
        {
        }

        protected RelocatedStorageIdentifierPointer(DataRow row)
            : base(row)
        {
            // Matches the default constructor, which also passes true, so the item's own CRC is
            // not read or written; the checksum is kept by hand in the first two bytes.
            IgnoreCrc = true;
        }

        #endregion

        #region Reading <static>

        public static int FastRead(Channel channel)
        {
            Logger logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:> channel: {channel}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (channel.Platform == null)
            {
                throw new CommunicationException(CyveZo.Ratatosk.Properties.Resources.PlatformNotSetOnChannel);
            }

            var read = new byte[FullSize];
            // The whole six-byte record is read from the start of NVRAM, and a checksum mismatch
            // is rejected with a LayoutException before any value is returned.
            if (!ReadAndValidate(channel, read))
            {
                throw new LayoutException("not a valid pointer");
            }
            // Skipping the two checksum bytes leaves exactly the four pointer bytes for ToInt32.
            var value = BitConverter.ToInt32(read.Skip(2).ToArray(), 0);

            logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:< value=0x{value:X4}");
            }

            return value;
        }

        public static int FastRead(MemoryBlock mb)
        {
            Logger logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:> memoryBlock: {mb}");
            }

            if (mb is null)
            {
                throw new ArgumentNullException(nameof(mb));
            }

            const uint expectedWordsize = 1;
            if (mb.MemorySpace.WordSize != expectedWordsize)
            {
                throw new ArgumentException($"The given memory block's word size({mb.MemorySpace.WordSize}) is not {expectedWordsize}", "wordsize");
            }

            var read = new byte[FullSize];
            // Copies the record from the beginning of Data, in line with Start being 0 for the
            // channel path.
            Buffer.BlockCopy(mb.Data, 0, read, 0, read.Length);
            if (BitConverter.ToInt16(read, 0) != LayoutItem.CalculateCrc(read.Skip(2).ToArray()))
            {
                throw new LayoutException("not a valid pointer");
            }
            var value = BitConverter.ToInt32(read.Skip(2).ToArray(), 0);

            logger = Logger;
            if (logger?.IsTraceEnabled == true)
            {
                logger.Trace($"{FixedName}.{nameof(FastRead)}:< value=0x{value:X4}");
            }

            return value;
        }

        private static bool ReadAndValidate(Channel channel, byte[] data)
        {
            // Reads into the caller's buffer from address Start in the space named "Nvram", then
            // compares the Int16 at offset 0 with the CRC of the remaining four bytes.
            channel.Read("Nvram", Start, data);
            return (BitConverter.ToInt16(data, ChecksumOffset) == LayoutItem.CalculateCrc(data.Skip(2).ToArray()));
        }

        #endregion
    }
}
