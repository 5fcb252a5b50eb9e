/*
 * Builds and parses a chunk with a six-byte header (a marker byte, a zero byte, a 16-bit start
 * address and a 16-bit word count), followed by the payload words. Every constructor chains to the
 * (space, address) one, which writes the header with a zero count; the segment, buffer and block
 * constructors then set SizeInWords and append payload bytes. ToMemoryBlock reads the bytes after
 * the header back into a block typed by word size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class Coyote3Chunk : Chunk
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
        /// Constant identifying the beginning of NVRAM segments in YRAM.
        /// </summary>
        private const byte yramMarker = 0x04;

        /// <summary>
        /// Constant identifying the beginning of NVRAM segments in XRAMYRAM space.
        /// </summary>
        private const byte xyramMarker = 0x08;

        /// <summary>
        /// Only these four spaces can be encoded, since GetMemorySpaceMarker throws for any other
        /// key; Pram here uses 4-byte words, matching ParseMemorySpace.
        /// </summary>
        internal static Dictionary<MemorySpace, byte> findMemorySpaceMarkerDict = new Dictionary<MemorySpace, byte>()
        {
            { new MemorySpace("Xram", 2), xramMarker },
            { new MemorySpace("Yram", 2), yramMarker },
            { new MemorySpace("Xyram", 4), xyramMarker },
            { new MemorySpace("Pram", 4), pramMarker },
        };

        /// <summary>
        /// Marker and zero byte, address, and word count take two bytes each, so the payload starts
        /// at byte 6.
        /// </summary>
        private const int dataOffset = 3 * sizeof(Int16);


        public short SpaceType
        {
            get
            {
                return GetMemorySpaceMarker(MemorySpace);
            }
        }

        public static int MinimumSize { get { return 3*sizeof(Int16); } }

        public override int SizeInWords
        {
            get
            {
                // Reads header bytes 4 and 5, so the header must be appended first.
                return BitConverter.ToInt16(TypedData, 2 * sizeof(Int16));
            }
            set
            {
                var bytes = BitConverter.GetBytes((Int16)value);
                // Overwrites offsets 4 and 5 when they exist and otherwise appends; the
                // constructors write the six-byte header first, so they take the overwrite path.
                if (TypedData.Length > 4)
                {
                    TypedData[4] = bytes[0];
                }
                else
                {
                    AppendData(new byte[] {bytes[0]});
                }
                if (TypedData.Length > 5)
                {
                    TypedData[5] = bytes[1];
                }
                else
                {
                    AppendData(new byte[] { bytes[1] });
                }
            }
        }

        /// <summary>
        /// Runs the base Chunk(), which gives a 1-byte Nvram space at address 0 and no header.
        /// </summary>
        private Coyote3Chunk()
        {
        }


        internal Coyote3Chunk(MemorySpace memorySpace, Int16 startAddress)
            : base(memorySpace, startAddress)
        {
            // Header bytes 0 and 1: the marker, then the zero byte that ParseMemorySpace requires
            // at offset+1.
            AppendData(new[] { (byte)SpaceType, (byte)0 });

            // Bytes 2 and 3 hold the address; the next two zero bytes reserve room for the word
            // count.
            AppendData(startAddress);
            AppendData(new byte[2]);
            Address = startAddress;
        }

        /// <summary>
        /// The start address is cast to Int16, keeping only its low 16 bits; for example, 0x12345
        /// becomes 0x2345.
        /// </summary>
        internal Coyote3Chunk(CodeSegment segment)
            : this(segment.MemorySpace, (Int16)segment.StartAddress)
        {
            // Represent data as bytes depending on memoryspace word size
            var dataAsBytes = new byte[segment.MemorySpace.WordSize * segment.Data.Length];

            // The unboxing casts throw InvalidCastException unless the elements are exactly Int16
            // for 2-byte spaces or Int32 for 4-byte spaces; any other word size is rejected.
            if (segment.MemorySpace.WordSize == 2)
            {
                for (int i = 0; i < segment.Data.Length; i++)
                {
                    BitConverter.GetBytes((Int16)segment.Data.GetValue(i)).CopyTo(dataAsBytes, i * 2);
                }
            }
            else if (segment.MemorySpace.WordSize == 4)
            {
                for (int i = 0; i < segment.Data.Length; i++)
                {
                    BitConverter.GetBytes((Int32)segment.Data.GetValue(i)).CopyTo(dataAsBytes, i * 4);
                }
            }
            else
            {
                // Only support for 2 byte words and 4 byte words (Pram)
                throw new ArgumentException("Only 2/4 byte spaces are unsupported");
            }

            // Equals the number of values; for example, 3 values in a 4-byte space fill 12 bytes
            // and give a count of 3.
            SizeInWords = dataAsBytes.Length / segment.MemorySpace.WordSize;

            if (segment.MemorySpace.WordSize == 2)
            {
                // Each 2-byte word is read and written back in the same BitConverter order, so the
                // appended bytes match dataAsBytes.
                var croppedData = new byte[dataAsBytes.Length];
                for (int i = 0; i < dataAsBytes.Length; i += segment.MemorySpace.WordSize)
                {
                    BitConverter.GetBytes(BitConverter.ToInt16(dataAsBytes, i)).CopyTo(croppedData, i);
                }
                AppendData(croppedData);
            }
            else
            {
                // Each 4-byte word is replaced by the result of
                // ExConversions.SwapUpperAndLower16Bits before it is appended.
                var swappedData = new byte[dataAsBytes.Length];
                for (int i = 0; i < dataAsBytes.Length; i += segment.MemorySpace.WordSize)
                {
                    BitConverter.GetBytes(ExConversions.SwapUpperAndLower16Bits(BitConverter.ToInt32(dataAsBytes, i))).CopyTo(swappedData, i);
                }
                AppendData(swappedData);
            }
        }


        /// <summary>
        /// Requires the byte after the marker to be zero and maps the marker to a space, throwing
        /// FirmwareException for an unknown marker.
        /// </summary>
        private static MemorySpace ParseMemorySpace(byte[] buffer, int offset)
        {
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
                case yramMarker:
                    return new MemorySpace("Yram", 2);
                case xyramMarker:
                    return new MemorySpace("Xyram", 4);
                case pramMarker:
                    return new MemorySpace("Pram", 4);
                default:
                    throw new FirmwareException(Resources.BadLoaderFormat);
            }
        }

        /// <summary>
        /// The header constructor rebuilds the header from the parsed marker and the 16-bit address
        /// at offset+2; the count is then copied from offset+4, which is dataOffset minus two.
        /// </summary>
        internal Coyote3Chunk(byte[] buffer, int offset)
            : this(ParseMemorySpace(buffer, offset), BitConverter.ToInt16(buffer, offset + sizeof(UInt16)))
        {
            SizeInWords = BitConverter.ToInt16(buffer, offset + dataOffset - sizeof(UInt16));

            // Zero is rejected, and so is any count with the top bit set, because the getter reads
            // it as a signed Int16; for example, 0x8000 reads as -32768.
            if (SizeInWords <= 0)
            {
                throw new ArgumentException(@"SizeInWords must be a positive value.");
            }

            // Imitating old firmware's load procedure which doesn't care about word sizes here. The word size is only used by the main processor/firmware.
            int totalLength = dataOffset + (SizeInWords * MemorySpace.WordSize);
            int wordSize = MemorySpace.WordSize;

            switch (wordSize)
            {
                case sizeof(Int16):  // 2 byte memory spaces

                    // Copies one word per step from offset+6 onward; for example, a count of 3
                    // reads offsets 6, 8 and 10, and a buffer that ends earlier makes BitConverter
                    // throw.
                    for (int i = dataOffset; i < totalLength; i = i + MemorySpace.WordSize)
                    {
                        var singleValue = BitConverter.ToInt16(buffer, offset + i);
                        AppendData(singleValue);
                    }

                    break;

                case sizeof(Int32):    // 4 byte memory spaces

                    // Same walk in 4-byte steps; for example, a count of 2 reads offsets 6 and 10.
                    for (int i = dataOffset; i < totalLength; i = i + MemorySpace.WordSize)
                    {
                        var singleValue = BitConverter.ToInt32(buffer, offset + i);
                        AppendData(singleValue);
                    }

                    break;

                default:
                    throw new ArgumentException("Can't chunk other than 2 and 4 byte spaces");
            }

        }

        /// <summary>
        /// The address is cast to Int16 as in the segment constructor, and each value is unboxed to
        /// the integer type of the word size, so element types must match that type exactly.
        /// </summary>
        internal Coyote3Chunk(MemoryBlock block)
            : this(block.MemorySpace, (Int16)block.Address)
        {
            SizeInWords = block.Data.Length;

            foreach (var datum in block.Data)
            {
                byte[] bytes;

                switch (MemorySpace.WordSize)
                {
                    case sizeof(byte):
                        bytes = new byte[] { (byte)datum };
                        break;

                    case sizeof(Int16):
                        bytes = BitConverter.GetBytes((Int16)datum);
                        break;

                    case sizeof(Int32):
                        bytes = BitConverter.GetBytes((Int32)datum);
                        break;

                    case sizeof(Int64):
                        bytes = BitConverter.GetBytes((Int64)datum);
                        break;

                    default:
                        throw new LayoutException("Illegal value for word size: {0}", MemorySpace.WordSize.ToString(CultureInfo.InvariantCulture));
                }

                AppendData(bytes);
            }
        }

        /// <summary>
        /// Throws ArgumentException naming the space when it is not a dictionary key; the
        /// constructors reach this through SpaceType before writing any byte.
        /// </summary>
        private static byte GetMemorySpaceMarker(MemorySpace memorySpace)
        {
            if (!findMemorySpaceMarkerDict.ContainsKey(memorySpace))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.MemorySpaceNotSupported, memorySpace.Name));
            }

            return findMemorySpaceMarkerDict[memorySpace];
        }

        /// <summary>
        /// Convert the chunk to a Memory Block
        /// </summary>
        /// <returns>the equivalent <see cref="MemoryBlock"/></returns>
        public override MemoryBlock ToMemoryBlock()
        {
            // In theory there should be no remaining data after converting to a memory block

            switch (MemorySpace.WordSize)
            {
                case 1:
                {
                    // The payload is every byte after the six-byte header; each case splits it
                    // into words of its size.
                    int size = this.TypedData.Length - dataOffset;
                    return new MemoryBlock8(this.MemorySpace, this.Address, this.TypedData.Skip(dataOffset).Take(size).ToArray());
                }
                case 2:
                {
                    int size = this.TypedData.Length - dataOffset;
                    // Integer division drops a partial trailing word; for example, 5 payload bytes
                    // give 2 shorts.
                    short[] data = new short[size / 2];
                    for (int i = 0; i < (size / 2); i++)
                    {
                        data[i] = BitConverter.ToInt16(this.TypedData, dataOffset + (2 * i));
                    }
                    return new MemoryBlock16(this.MemorySpace, this.Address, data);
                }
                case 4:
                {
                    int size = this.TypedData.Length - dataOffset;
                    int[] data = new int[size / 4];
                    for (int i = 0; i < (size / 4); i++)
                    {
                        data[i] = BitConverter.ToInt32(this.TypedData, dataOffset + (4 * i));
                    }
                    return new MemoryBlock32(this.MemorySpace, this.Address, data);
                }
                case 8:
                {
                    int size = this.TypedData.Length - dataOffset;
                    long[] data = new long[size / 8];
                    for (int i = 0; i < (size / 8); i++)
                    {
                        data[i] = BitConverter.ToInt64(this.TypedData, dataOffset + (8 * i));
                    }
                    return new MemoryBlock64(this.MemorySpace, this.Address, data);
                }
                default:
                    throw new LayoutException("Illegal value for word size: {0}", MemorySpace.WordSize.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
