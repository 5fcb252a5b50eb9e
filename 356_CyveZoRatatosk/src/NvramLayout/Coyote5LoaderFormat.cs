/*
 * Builds and parses the Coyote5 loader image: a 4-byte CRC32, then Coyote5Chunks, then an end
 * chunk made of marker 128 with a zero pad byte when the chunk bytes have an even length. Format
 * adds one Coyote5Chunk per segment or block, without splitting, then recomputes the CRC over the
 * chunk bytes plus the end chunk. Parsing walks chunks from just past the CRC up to an aligned end
 * marker, then recomputes the CRC and compares it with the stored word. Checksum exposes only the
 * low 16 bits of that CRC.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Ratatosk.Properties;

    /// <summary>
    /// Format byte array in the Coyote5 loader format
    /// </summary>
    /// <remarks>
    /// Format of Coyote5 chunk loader:
    /// [0-3]       CRC32-checksum
    /// [4-..]      Chunk
    /// [EOF-1:EOF] 16 bit chunck consisting of 1 byte endmarker (128) and 1 byte alignment padding if needed (0).
    /// </remarks>
    public class Coyote5LoaderFormat : LoaderFormat
    {
        private const byte endMarker = 128;
        private readonly Crc32 Crc32 = new Crc32();
        /// <summary>
        /// Unpadded end chunk, returned when the chunk bytes have an odd length.
        /// </summary>
        private readonly byte[] _endChunk = new byte[] { endMarker };
        /// <summary>
        /// Padded end chunk, returned when the chunk bytes have an even length.
        /// </summary>
        private readonly byte[] _endChunkWithPadding = new byte[] { endMarker, 0x00 };

        private int _checksum32;

        public override short Checksum
        {
            // Truncates to the low 16 bits: a CRC of 0x12345678 gives 0x5678.
            get { return (short)Checksum32; }
        }

        public override int Checksum32
        {
            get { return _checksum32; }
        }

        public override short EndMarker
        {
            get { return endMarker; }
        }

        public byte[] EndChunk
        {
            get
            {
                // Keeps the whole image even in length: 6 chunk bytes give 4+6+2=12 bytes, and 5
                // chunk bytes give 4+5+1=10.
                if (base.Data.Length % 2 == 0)
                {
                    return _endChunkWithPadding;
                }
                return _endChunk;
            }
        }

        public override byte[] Data
        {
            get
            {
                var loaderWithoutChecksum = base.Data;
                var ret = new List<byte>();
                ret.AddRange(BitConverter.GetBytes(Checksum32));
                ret.AddRange(loaderWithoutChecksum);
                ret.AddRange(EndChunk);

                return ret.ToArray();
            }
        }

        internal override void Format(IEnumerable<CodeSegment> segments)
        {
            if (segments == null)
            {
                throw new ArgumentNullException("segments is null");
            }

            // Replaces any earlier chunks, so the CRC below covers only these segments.
            ClearChunks();

            foreach (var segment in segments)
            {
                var chunk = new Coyote5Chunk(segment);
                base.AddChunk(chunk);
            }

            // The CRC covers the serialized chunks followed by the end chunk, but not the CRC word
            // itself.
            _checksum32 = BitConverter.ToInt32(
                Crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        public override void Format(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }

            ClearChunks();

            foreach (var block in blocks)
            {
                var chunk = new Coyote5Chunk(block);
                base.AddChunk(chunk);
            }

            _checksum32 = BitConverter.ToInt32(
                Crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        public override void Format(MemoryBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            var chunk = new Coyote5Chunk(block);
            // Appends without clearing, and the CRC is then recomputed over every chunk now held.
            AddChunk(chunk);

            _checksum32 = BitConverter.ToInt32(
                Crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        public override void Parse(byte[] data)
        {
            ParseAndAdvanceIndex(data, 0);
        }

        /// <summary>
        /// Parses an array of bytes into chunks, and returns the new index
        /// </summary>
        /// <param name="data">The data to parse</param>
        /// <param name="globalOffset">The current index</param>
        /// <returns>The new index</returns>        
        public override int ParseAndAdvanceIndex(byte[] data, int globalOffset)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data is null or empty");
            }
            // Requires the 4-byte CRC plus at least 2 more bytes past the offset.
            if (data.Length < 6 + globalOffset)
            {
                throw new LayoutException("{0} : {1}",
                                          Resources.BadLoaderFormat,
                                          "Given data has less than 6 available bytes for parse");
            }

            bool endMarkerWasFound = false;
            ClearChunks();

            // Check for special characteristics of Coyote 5:
            // #1 - Endmarker of the whole loader, thus must be together
            // with the other endmarker, i.e. at the end of the loader
            // #2 - It is 16-bit alignment sensitive, thus must not 
            // be at an odd address

            int index = 4 + globalOffset;
            // Chunks start right after the 4-byte CRC; each pass checks for an end marker first
            // and otherwise reads one chunk.
            while (index <= (data.Length - 1))
            {
                if (data[index] == endMarker) //Possible end marker
                {
                    //Is endmarker aligned correctly?
                    if ((index - globalOffset) % 2 != 0)
                    {
                        // A marker at an odd distance from the image start can only be the
                        // unpadded one-byte end chunk.
                        endMarkerWasFound = true;
                        break;
                    }
                    if (index > data.Length - 2) // End of all
                    {
                        // A marker on the very last byte at an even distance has no pad byte, so
                        // the loop ends without an end and the method throws.
                        break;
                    }
                    if (data[index + 1] == 0) // Actual endmarker
                    {
                        // At an even distance the marker counts only when a zero follows;
                        // otherwise byte 128 begins a chunk.
                        endMarkerWasFound = true;
                        break;
                    }
                    // Ignore if this was a coincidence
                }

                var chunk = new Coyote5Chunk(data, index);
                AddChunk(chunk);

                // Advances past the chunk header (DataOffset) and SizeInWords times the word size
                // in payload bytes.
                index += chunk.DataOffset + (chunk.SizeInWords * chunk.MemorySpace.WordSize);
            }

            if (!endMarkerWasFound)
            {
                throw new LayoutException(Resources.BadLoaderFormat);
            }

            _checksum32 = BitConverter.ToInt32(
                Crc32.ComputeHash(Concat(base.Data, EndChunk).ToArray()), 0);
            // Compares the recomputed CRC with the machine-order int stored at the image start.
            if (Checksum32 != BitConverter.ToInt32(data, globalOffset))
            {
                throw new LayoutException(Resources.BadLoaderFormat);
            }

            // Returns the absolute index just past the end chunk; its length is taken again from
            // the parity of the parsed chunk bytes.
            return index + EndChunk.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the CRC32 instance this class owns.
                Crc32.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
