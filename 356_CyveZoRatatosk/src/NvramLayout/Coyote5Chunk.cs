/*
 * Builds and parses a chunk whose header layout depends on the start address: a two-byte marker
 * field, then the address in two bytes (or three when it exceeds 65535), then a 16-bit word count,
 * then the payload. The marker comes from one of two tables that differ only in the Pram entry,
 * again chosen by the address. Every constructor chains to the (space, address) one, which writes
 * the header with a zero count; the others then store the count and append payload bytes, and
 * ToMemoryBlock hands the bytes after the header back as a memory block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class Coyote5Chunk : Chunk
    {
        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in PRAM.
        /// </summary>
        private const byte pramMarker = 0x01;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAM.
        /// </summary>
        private const byte xramMarker = 0x02;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAM with 24 bit words.
        /// </summary>
        private const byte xram24Marker = 0x03;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in YRAM.
        /// </summary>
        private const byte yramMarker = 0x04;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in YRAM with 24 bit words.
        /// </summary>
        private const byte yram24Marker = 0x05;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in PRAM that requires 32 bits (Falcon 1.0)
        /// </summary>
        private const byte pramExtraMarker = 0x06;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAMYRAM space (Coyote 2 and above)
        /// </summary>
        private const byte xyramMarker = 0x08;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAMYRAM space that requires 48 bit word in that space (Falcon 1.0)
        /// </summary>
        private const byte xyram48Marker = 0x07;

        /// <summary>
        /// Entries shared by both marker tables; the Pram entry is added separately to each.
        /// </summary>
        internal static Dictionary<MemorySpace, byte> CommonMemorySpaceMarkerDict = new Dictionary<MemorySpace, byte>()
        {
            { new MemorySpace("Xram", 2), xramMarker },
            { new MemorySpace("Xram24", 3), xram24Marker },
            { new MemorySpace("Yram", 2), yramMarker },
            { new MemorySpace("Yram24", 3), yram24Marker },
            { new MemorySpace("Xyram", 4), xyramMarker },
            { new MemorySpace("Xyram48", 6), xyram48Marker }
        };

        /// <summary>
        /// The big and small tables differ only in the marker for 4-byte Pram; ToDictionary throws
        /// on a repeated key, so the added Pram entry must stay out of the common table.
        /// </summary>
        internal static Dictionary<MemorySpace, byte> BigMemorySpaceMarkerDict =
            CommonMemorySpaceMarkerDict
                .Concat(new[]
                {
                    new KeyValuePair<MemorySpace, byte>(new MemorySpace("Pram", 4),
                        pramExtraMarker),
                }).ToDictionary(p => p.Key, p => p.Value);

        internal static Dictionary<MemorySpace, byte> SmallMemorySpaceMarkerDict =
            CommonMemorySpaceMarkerDict
                .Concat(new[]
                {
                    new KeyValuePair<MemorySpace, byte>(new MemorySpace("Pram", 4), pramMarker),
                }).ToDictionary(p => p.Key, p => p.Value);

        /// <summary>
        /// Addresses above 65535 do not fit a two-byte field; this one test sets the address width,
        /// the count and data offsets, and which marker table is used.
        /// </summary>
        private bool IsBigMemorySpace
        {
            get { return Address > 65535; }
        }

        public int SizeInWordsOffset
        {
            get
            {
                // The count follows the marker field and the address: offset 4 for a two-byte
                // address, 5 for a three-byte one.
                return 2 * sizeof(Int16) + (IsBigMemorySpace ? 1 : 0);
            }
        }

        public override int DataOffset 
        {
            get
            {
                // The payload follows the two-byte count, so it starts at 6 or 7.
                return SizeInWordsOffset + 2;
            }
        }

        public short SpaceType
        {
            get
            {
                var memorySpaceMarkerDict = IsBigMemorySpace ? BigMemorySpaceMarkerDict : SmallMemorySpaceMarkerDict;

                if (!memorySpaceMarkerDict.ContainsKey(MemorySpace))
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.MemorySpaceNotSupported, MemorySpace.Name));
                }

                return memorySpaceMarkerDict[MemorySpace];
            }
        }

        public override int SizeInWords
        {
            get
            {
                // Read as unsigned, so the count ranges from 0 to 65535.
                return BitConverter.ToUInt16(TypedData, SizeInWordsOffset);
            }
            set
            {
                if (value < 0 || value > UInt16.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("SizeInWords");
                }

                // The Int16 cast keeps the same two low bytes; for example, 40000 is written as
                // 0x40, 0x9C and read back as 40000 by the unsigned getter.
                var dataToWrite = BitConverter.GetBytes((Int16)value);
                // The header must already be appended; the constructors meet this by writing the
                // zero count first.
                if (TypedData.Length < DataOffset)
                {
                    throw new IndexOutOfRangeException(string.Format(CultureInfo.CurrentCulture, Resources.SizeTooSmall, SizeInWordsOffset + sizeof(Int16)));
                }

                TypedData[SizeInWordsOffset] = dataToWrite[0];
                TypedData[SizeInWordsOffset + 1] = dataToWrite[1];
            }
        }

        public static int MinimumSize 
        {
            // Six bytes: the smallest header, the one with a two-byte address.
            get { return 3*sizeof(Int16); }
        }

        internal Coyote5Chunk(MemorySpace memorySpace, int startAddress)
            : base(memorySpace, startAddress)
        {
            // Address is already set by the base constructor, so SpaceType picks its table from
            // it; being a short, it is written as two bytes, the marker then a zero byte that the
            // parsers check at offset+1.
            AppendData(SpaceType);

            if (IsBigMemorySpace)
            {
                // Keeps the three low bytes of the address; for example, 0x012345 becomes 45 23
                // 01, the count then lands at offset 5 and the data at 7.
                AppendData(BitConverter.GetBytes(startAddress).Take(3).ToArray());
            }
            else
            {
                AppendData((Int16) startAddress);
            }
            // Zero placeholder for the count, which SizeInWords overwrites.
            AppendData(new byte[2]);
        }

        internal Coyote5Chunk(CodeSegment segment)
            : this(segment.MemorySpace, segment.StartAddress)
        {
            // HACK - To support NVLOAD ???
            if (segment.Data == null)
            {
                // A segment without data leaves a header-only chunk with a count of zero.
                return;
            }

            SizeInWords = segment.Data.Length;

            // Collects each value as WordSize bytes from ExArray.GetValueInBytes and appends them
            // in one call, so TypedData is reallocated once rather than per word.
            List<byte> bytes = new List<byte>();
            for (var i = 0; i < segment.Data.Length; i++)
            {
                bytes.AddRange(ExArray.GetValueInBytes(segment.Data, i, segment.MemorySpace.WordSize));
            }

            AppendData(bytes.ToArray());
        }

        /// <summary>
        /// Checks that at least MinimumSize bytes remain and that the byte after the marker is
        /// zero, then maps the marker to a space; both Pram markers yield the same 4-byte Pram
        /// space.
        /// </summary>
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
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            byte spaceMarker = buffer[offset];
            switch (spaceMarker)
            {
                case xramMarker:
                    return new MemorySpace("Xram", 2);
                case xram24Marker:
                    return new MemorySpace("Xram24", 3);
                case yramMarker:
                    return new MemorySpace("Yram", 2);
                case yram24Marker:
                    return new MemorySpace("Yram24", 3);
                case xyramMarker:
                    return new MemorySpace("Xyram", 2 + 2);
                case xyram48Marker:
                    return new MemorySpace("Xyram48", 2 + 2 + 2);
                case pramMarker:
                    return new MemorySpace("Pram", 4);
                case pramExtraMarker:
                    return new MemorySpace("Pram", 4);
                default:
                    throw new FirmwareException(Resources.BadLoaderFormat);
            }
        }

        /// <summary>
        /// Only the Pram extra marker takes its address from GetNumber over three bytes; every
        /// other marker reads two unsigned bytes, for example 34 12 giving 0x1234.
        /// </summary>
        internal static int ParseAddress(byte[] buffer, int offset)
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
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            byte spaceMarker = buffer[offset];
            switch (spaceMarker)
            {
                case pramMarker:
                case xramMarker:
                case xram24Marker:
                case yramMarker:
                case yram24Marker:
                case xyram48Marker:
                case xyramMarker:
                    return BitConverter.ToUInt16(buffer, offset + sizeof(UInt16));
                case pramExtraMarker:
                    return (int)buffer.GetNumber(offset + sizeof(UInt16), 3);
                default:
                    throw new FirmwareException(Resources.BadLoaderFormat);
            }
        }

        /// <summary>
        /// Space and address come from the static parsers before the header is rebuilt; because
        /// DataOffset depends on the parsed address, the count is read at offset+4 or offset+5.
        /// </summary>
        internal Coyote5Chunk(byte[] buffer, int offset) 
            : this(ParseMemorySpace(buffer, offset), ParseAddress(buffer, offset))
        {
            if (buffer.Length - offset < DataOffset)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }

            SizeInWords = BitConverter.ToUInt16(buffer, offset + SizeInWordsOffset);

            // Bounds check before copying; for example, a count of 3 in a 3-byte space with a
            // two-byte address needs 6 + 9 = 15 bytes from offset.
            int expectedTotalLenght = DataOffset + (SizeInWords * MemorySpace.WordSize);
            if (buffer.Length - offset < expectedTotalLenght)
            {
                throw new FirmwareException(Resources.BadLoaderFormat);
            }
            var absoluteContentOffset = offset + DataOffset;
            // Payload bytes are copied as they are, with no per-word conversion.
            AppendData(buffer.Skip(absoluteContentOffset).Take(SizeInWords*MemorySpace.WordSize).ToArray());
        }

        /// <summary>
        /// The count is the number of values in block.Data, and each value becomes WordSize bytes
        /// through ExArray.GetValueInBytes, as in the segment constructor.
        /// </summary>
        internal Coyote5Chunk(MemoryBlock block) : this(block.MemorySpace, block.Address)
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
            // Every byte after the header, whose length depends on the address, is passed to
            // MemoryBlock.CreateFromData.
            return MemoryBlock.CreateFromData(this.MemorySpace, this.Address, this.TypedData.Skip(this.DataOffset).Take(size).ToArray());
        }
    }
}
