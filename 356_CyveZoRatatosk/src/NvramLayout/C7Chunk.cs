using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Chunk layout: a 2-byte space marker, a 4-byte start address at offset 2, a 2-byte word count
    /// at offset 6, then the data. Eight header bytes in all.
    /// </summary>
    internal class C7Chunk : Chunk
    {
        /// <summary>
        /// Constant to mark the end of NVRAM segments in DRAM or beginning of NVRAM segments in PRAM, XRAM or YRAM
        /// </summary>
        public const byte END_MARKER = 0x80;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in DRAM only.
        /// </summary>
        private const byte DRAM_MARKER = 0x09;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in PRAM (Coyote 2 only)
        /// </summary>
        private const byte PRAM_EXTRA_MARKER = 0x06;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in PRAM (Coyote 3 and lower)
        /// </summary>
        private const byte PRAM_MARKER = 0x01;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAM (Coyote 1 16 bit)
        /// </summary>
        private const byte XRAM_MARKER = 0x02;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAM (Coyote 3 24 bit)
        /// </summary>
        private const byte XRAM24_MARKER = 0x03;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAMYRAM space.
        /// </summary>
        private const byte XYRAM_MARKER = 0x08;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAMYRAM space that need 48 bit (Falcon 1.0 only)
        /// </summary>
        private const byte XYRAM48_MARKER = 0x07;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in YRAM (Coyote 1/2 16 bit).
        /// </summary>
        private const byte YRAM_MARKER = 0x04;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in YRAM (Coyote 3 24bit).
        /// </summary>
        private const byte YRAM24_MARKER = 0x05;

        /// <summary>
        /// Keys are MemorySpace values, so lookups depend on MemorySpace equality. Pram maps only
        /// to 0x06, so a chunk built from a Pram space always writes that marker, even though 0x01
        /// is also read back as Pram.
        /// </summary>
        internal static readonly Dictionary<MemorySpace, byte> MemorySpaceMarkerDict = new Dictionary<MemorySpace, byte>()
        {
            { new MemorySpace("Xram", 2), XRAM_MARKER },
            { new MemorySpace("Xram24", 3), XRAM24_MARKER },
            { new MemorySpace("Yram", 2), YRAM_MARKER },
            { new MemorySpace("Yram24", 3), YRAM24_MARKER },
            { new MemorySpace("Xyram", 4), XYRAM_MARKER },
            { new MemorySpace("Xyram48", 6), XYRAM48_MARKER },
            { new MemorySpace("Pram", 2), PRAM_EXTRA_MARKER },
            { new MemorySpace("Dram", 1), DRAM_MARKER }
        };

        /// <summary>
        /// Matches the eight-byte header: marker (2), address (4), word count (2).
        /// </summary>
        public static int MinimumSize
        {
            get { return 8; }
        }

        public override int DataOffset
        {
            get
            {
                // The data starts right after the 2-byte word count, at byte 8.
                return SizeInWordsOffset + 2;
            }
        }

        public override int SizeInWords
        {
            get
            {
                // Reads the stored count field, not a value computed from the data length. The
                // count is in words, not bytes.
                return BitConverter.ToUInt16(TypedData, SizeInWordsOffset);
            }
            set
            {
                // The count field holds 16 bits, so at most 65535 words fit in one chunk.
                if (value < 0 || value > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("SizeInWords");
                }

                var dataToWrite = BitConverter.GetBytes((UInt16)value);
                // The header must already be fully appended before the count can be written in
                // place. That is why constructors write the count only after chaining to the
                // header-building constructor.
                if (TypedData.Length < DataOffset)
                {
                    throw new IndexOutOfRangeException(string.Format(CultureInfo.CurrentCulture, Resources.SizeTooSmall, SizeInWordsOffset + sizeof(UInt16)));
                }

                TypedData[SizeInWordsOffset] = dataToWrite[0];
                TypedData[SizeInWordsOffset + 1] = dataToWrite[1];
            }
        }

        public int SizeInWordsOffset
        {
            get
            {
                // The marker takes 2 bytes and the Int32 address 4, so the count starts at byte 6.
                return 6;
            }
        }

        public short SpaceType
        {
            get
            {
                // Throws for any space not in the marker table, so such a chunk cannot be built at
                // all.
                if (!MemorySpaceMarkerDict.ContainsKey(MemorySpace))
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.MemorySpaceNotSupported, MemorySpace.Name));
                }

                return MemorySpaceMarkerDict[MemorySpace];
            }
        }

        internal C7Chunk(MemorySpace memorySpace, int startAddress)
            : base(memorySpace, startAddress)
        {
            // SpaceType is a short, so the Int16 overload writes the marker byte followed by a
            // zero byte, as the parser expects.
            AppendData(SpaceType);

            // The Int32 overload writes all four address bytes, little-endian on usual platforms.
            AppendData(startAddress);
            // Placeholder for the word count, so SizeInWords can be set afterwards.
            AppendData(new byte[2]);
        }

        internal C7Chunk(CodeSegment segment)
            : this(segment.MemorySpace, segment.StartAddress)
        {
            // A bss segment writes only its length, appended after the zero count field, and no
            // data. Its word count field stays 0.
            if (segment.IsBssSection)
            {
                var assert = BitConverter.GetBytes((UInt16)segment.Data.Length);
                AppendData(assert);

                return;
            }

            // A segment without data keeps a zero word count and an empty payload.
            if (segment.Data == null)
            {
                return;
            }

            SizeInWords = segment.Data.Length;

            for (var i = 0; i < segment.Data.Length; i++)
            {
                // Each element is written with the word size of its space. For example, 3 values
                // in a 3-byte space give 9 data bytes.
                var bytes = ExArray.GetValueInBytes(segment.Data, i, segment.MemorySpace.WordSize);
                AppendData(bytes);
            }
        }

        internal C7Chunk(byte[] buffer, int offset) : this(ParseMemorySpace(buffer, offset), ParseAddress(buffer, offset))
        {
            // Must come after header parsing, because DataOffset is only known once the instance
            // exists.
            if (buffer.Length - offset < DataOffset)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            // Overwrites the zero placeholder with the count read from the buffer.
            SizeInWords = BitConverter.ToUInt16(buffer, offset + SizeInWordsOffset);

            // Example: 10 words in Xram24 need 8 + 10*3 = 38 bytes from the offset.
            int expectedTotalLenght = DataOffset + (SizeInWords * MemorySpace.WordSize);
            if (buffer.Length - offset < expectedTotalLenght)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }
            var absoluteContentOffset = offset + DataOffset;

            // Copies only this chunk's bytes. Data that follows belongs to later chunks.
            AppendData(buffer.Skip(absoluteContentOffset).Take(SizeInWords * MemorySpace.WordSize).ToArray());
        }

        internal C7Chunk(MemoryBlock block) : this(block.MemorySpace, block.Address)
        {
            SizeInWords = block.Data.Length;

            for (var i = 0; i < block.Data.Length; i++)
            {
                var bytes = ExArray.GetValueInBytes(block.Data, i, this.MemorySpace.WordSize);
                AppendData(bytes);
            }
        }

        /// <summary>
        /// Convert the chunk to a Memory Block
        /// </summary>
        /// <returns>the equivalent <see cref="MemoryBlock"/></returns>
        public override MemoryBlock ToMemoryBlock()
        {
            // In theory there should be no remaining data after converting to a memory block

            int size = this.TypedData.Length - this.DataOffset;
            // Everything after the header is taken as data, so any trailing bytes would become
            // part of the block.
            return MemoryBlock.CreateFromData(this.MemorySpace, this.Address, this.TypedData.Skip(this.DataOffset).Take(size).ToArray());
        }

        internal static int ParseAddress(byte[] buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // Needs a whole eight-byte header from the offset before any field is read.
            if (buffer.Length - offset < MinimumSize)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            ////The end marker byte 0x80 the second byte is not defined.
            if (buffer[offset + 1] != 0)
            {
                if (!IsFinalChunk(buffer))
                {
                    throw new FirmwareException(Resources.BadLoaderFormat);
                }
            }

            byte spaceMarker = buffer[offset];
            switch (spaceMarker)
            {
                case XRAM_MARKER:
                case YRAM_MARKER:
                case XRAM24_MARKER:
                case YRAM24_MARKER:
                case XYRAM_MARKER:
                case XYRAM48_MARKER:
                case PRAM_MARKER:
                case PRAM_EXTRA_MARKER:
                case DRAM_MARKER:
                    // The address sits at byte 2 as a signed Int32, right after the 2-byte marker.
                    return BitConverter.ToInt32(buffer, offset + sizeof(UInt16));

                default:
                    throw new FirmwareException(Resources.BadLoaderFormat);
            }
        }

        internal static MemorySpace ParseMemorySpace(byte[] buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (buffer.Length - offset < MinimumSize)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            ////The end marker byte 0x80 the second byte is not defined.
            if (buffer[offset + 1] != 0)
            {
                if (!IsFinalChunk(buffer))
                {
                    throw new FirmwareException(Resources.BadLoaderFormat);
                }
            }

            byte spaceMarker = buffer[offset];
            switch (spaceMarker)
            {
                case XRAM_MARKER:
                    return new MemorySpace("Xram", 2);
                case XRAM24_MARKER:
                    return new MemorySpace("Xram24", 3);
                case YRAM_MARKER:
                    return new MemorySpace("Yram", 2);
                case YRAM24_MARKER:
                    return new MemorySpace("Yram24", 3);
                case XYRAM_MARKER:
                    // Word sizes are written as sums of 16-bit parts, for example 2 + 2 for 32-bit
                    // Xyram words.
                    return new MemorySpace("Xyram", 2 + 2);
                case XYRAM48_MARKER:
                    return new MemorySpace("Xyram48", 2 + 2 + 2);
                case PRAM_MARKER:
                    // 0x01 and 0x06 both give Pram with a 2-byte word, but writing back always
                    // uses 0x06.
                    return new MemorySpace("Pram", 2);
                case PRAM_EXTRA_MARKER:
                    return new MemorySpace("Pram", 2);
                case DRAM_MARKER:
                    return new MemorySpace("Dram", 1);
                default:
                    throw new FirmwareException(Resources.BadLoaderFormat);
            }
        }

        /// <summary>
        /// Checks only the end of the buffer. An even length must end in 0x80 0x00, an odd length
        /// must end in 0x80. An empty buffer is never final.
        /// </summary>
        internal static bool IsFinalChunk(byte[] data)
        {
            bool lastChunk = false;

            if (data.Length > 0)
            {
                if (data.Length % sizeof(Int16) == 0)
                {
                    lastChunk = (data[data.Length - 2] == END_MARKER && data[data.Length - 1] == 0x00);
                }
                else
                {
                    lastChunk = (data[data.Length - 1] == END_MARKER);
                }
            }

            return lastChunk;
        }
    }
}
