/*
 * Builds and parses the C7 loader image: a 4-byte CRC32, then the base class's serialized chunks,
 * then an end chunk made of marker 128 plus a zero pad byte when the chunk bytes have an even
 * length. Each Format path adds chunks and then recomputes _checksum32 over the chunk bytes plus
 * the end chunk, so Checksum32 only matches the chunk list after a Format or a parse. Code
 * segments are split into C7Chunks of at most 255 aligned words each. Parsing walks the chunks
 * from just past the checksum up to an aligned end marker, then recomputes the CRC and compares it
 * with the stored word.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using CyveZo.Ratatosk.Properties;

    /// <summary>
    /// Format byte array in the C7 loader format
    /// </summary>
    /// <remarks>
    /// Format of C7 chunk loader:
    /// [0-3]       CRC32 checksums of data (4 bytes)
    /// [4-..]      Chunks
    /// [EOF-1:EOF] 16 bit chunck consisting of 1 byte endmarker (128) and 1 byte alignment padding if needed (0)
    /// </remarks>
    public class C7LoaderFormat : LoaderFormat
    {
        /// <summary>
        /// The first byte of the end chunk, and the byte the parser looks for at each chunk
        /// boundary.
        /// </summary>
        private const byte END_MARKER = 128;

        /// <summary>
        /// Owned by this instance and released in Dispose.
        /// </summary>
        private readonly Crc32 _crc32 = new Crc32();
        private int _checksum32;

        public override short Checksum
        {
            get { throw new NotImplementedException("The 16 bit checksum is deprecated in C7"); }
        }

        public override int Checksum32
        {
            get { return _checksum32; }
        }

        public override byte[] Data
        {
            get
            {
                var result = new List<byte>();
                // The CRC word goes first, in the machine's byte order; the CRC itself does not
                // cover these four bytes.
                result.AddRange(BitConverter.GetBytes(Checksum32));
                result.AddRange(base.Data);
                result.AddRange(EndChunk);
                return result.ToArray();
            }
        }

        public override short EndMarker
        {
            get { return END_MARKER; }
        }

        private byte[] EndChunk
        {
            get
            {
                // The padding keeps the whole image at an even length: 7 chunk bytes give 4+7+1=12
                // bytes, and 8 chunk bytes give 4+8+2=14.
                if (base.Data.Length % 2 != 0)
                {
                    return new[] { END_MARKER };
                }
                return new[] { END_MARKER, (byte)0x00 };
            }
        }


        public override void Format(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }

            // Replaces all existing chunks, while Format(MemoryBlock) below appends to them.
            ClearChunks();
            foreach (var block in blocks)
            {
                base.AddChunk(new C7Chunk(block));
            }

            // The CRC covers the serialized chunks followed by the end chunk; the first four bytes
            // of the hash are read as the int checksum.
            _checksum32 = BitConverter.ToInt32(
                _crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        public override void Format(MemoryBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            // Appends without clearing, and the CRC is then recomputed over every chunk held.
            AddChunk(new C7Chunk(block));
            _checksum32 = BitConverter.ToInt32(
                _crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        public override void Parse(byte[] data)
        {
            ParseAndAdvanceIndex(data, 0);
        }

        public override int ParseAndAdvanceIndex(byte[] data, int globalOffset)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data is null or empty");
            }
            // Input shorter than one minimal chunk past the offset is rejected unless
            // C7Chunk.IsFinalChunk accepts it.
            if (data.Length < C7Chunk.MinimumSize + globalOffset &&
                !C7Chunk.IsFinalChunk(data))
            {
                throw new LayoutException(
                    string.Format("{0} : Given data has less than {1} available bytes for parse",
                                  Resources.BadLoaderFormat, C7Chunk.MinimumSize));
            }

            bool endMarkerWasFound = false;
            ClearChunks();

            // Skips the 4-byte CRC at the start of this image.
            int index = 4 + globalOffset;
            while (index <= (data.Length - 1))
            {
                if (data[index] == END_MARKER) //Possible end marker
                {
                    //Is endmarker aligned correctly?
                    if ((index - globalOffset) % 2 != 0)
                    {
                        // A marker at an odd distance from the image start can only be the
                        // unpadded one-byte end chunk, for example index 11 when the chunk bytes
                        // have length 7.
                        endMarkerWasFound = true;
                        break;
                    }
                    // A marker at an even distance that sits on the last byte has no pad byte
                    // after it, so the loop exits without finding an end and the method throws.
                    if (index > data.Length - 2) // End of all
                    {
                        break;
                    }
                    // At an even distance the marker counts only when a zero pad byte follows;
                    // otherwise byte 128 is read as the start of a chunk.
                    if (data[index+1] == 0) // Actual endmarker
                    {
                        endMarkerWasFound = true;
                        break;
                    }
                    // Ignore if this was a coincidence
                }

				var chunk = new C7Chunk(data, index);
                AddChunk(chunk);

                // Advances past the chunk header (DataOffset) and its payload of SizeInWords times
                // the word size in bytes.
                index += chunk.DataOffset + (chunk.SizeInWords * chunk.MemorySpace.WordSize);
            }

            if (!endMarkerWasFound)
            {
                throw new LayoutException(Resources.BadLoaderFormat + " : Endmarker was not found");
            }

            // The CRC is recomputed from the parsed chunks serialized again, so this also checks
            // that parsing reproduces the same bytes.
            _checksum32 = BitConverter.ToInt32(
                _crc32.ComputeHash(Concat(base.Data, EndChunk).ToArray()), 0);
            if (Checksum32 != BitConverter.ToInt32(data, globalOffset))
            {
                throw new LayoutException(Resources.BadLoaderFormat + " : Checksum did not match");
            }

            // Returns an absolute index just past the end chunk, where a following loader in the
            // same buffer would start.
            return index + EndChunk.Length;
        }

        internal override void Format(IEnumerable<CodeSegment> segments)
        {
            if (segments == null)
            {
                throw new ArgumentNullException("segments");
            }

            ClearChunks();
            foreach (var chunk in CreateChunks(segments))
            {
                AddChunk(chunk);
            }

            _checksum32 = BitConverter.ToInt32(
                _crc32.ComputeHash(
                    Concat(base.Data, EndChunk).ToArray()), 0);
        }

        /// <summary>
        /// Turns each segment's words into bytes using a type picked by word size: 3-byte words are
        /// read as int and 5-8-byte words as long. Only elements of that exact type are taken. The
        /// bytes are then cut into chunks of up to 255 aligned words.
        /// </summary>
        private static IEnumerable<Chunk> CreateChunks(IEnumerable<CodeSegment> segments)
        {
            foreach (var segment in segments)
            {
                IEnumerable enumerator;
                var wordSize = segment.MemorySpace.WordSize;
                switch (wordSize)
                {
                    case 1:
                        enumerator = segment.Data.OfType<byte>();
                        break;
                    case 2:
                        enumerator = from element in segment.Data.OfType<short>() from t in BitConverter.GetBytes(element) select t;
                        break;
                    case 3:
                    case 4:
                        enumerator = from element in segment.Data.OfType<int>() from t in BitConverter.GetBytes(element) select t;
                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        enumerator = from element in segment.Data.OfType<long>() from t in BitConverter.GetBytes(element) select t;
                        break;
                    default:
                        throw new NotSupportedException(
                            string.Format("Unsupported word size: {0}", segment.MemorySpace.WordSize));
                }

                var memorySegmentAddress = segment.StartAddress;
                var data = enumerator.Cast<byte>().ToArray();

                var index = 0;
                while (index < data.Length)
                {
                    // Caps each chunk at 255 words. With AlignedWordSize 4, 1100 bytes become
                    // chunks of 1020 and 80 bytes.
                    var bytesToCopy = 255 * segment.AlignedWordSize;
                    if ((bytesToCopy + index) > data.Length)
                    {
                        bytesToCopy = data.Length - index;
                    }

                    // Yielded lazily, so chunks are built only as Format enumerates them.
                    yield return new
                        C7Chunk(new CodeSegment(segment.MemorySpace,
                                                memorySegmentAddress,
                                                data.Skip(index).Take(bytesToCopy).ToArray(),
                                                segment.IsBssSection));

                    // The address counts words, not bytes: in the example above the second chunk
                    // starts at StartAddress+255.
                    memorySegmentAddress += bytesToCopy / segment.AlignedWordSize;
                    index += bytesToCopy;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _crc32.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
