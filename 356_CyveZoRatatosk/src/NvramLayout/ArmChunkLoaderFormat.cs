/*
 * Builds an ARM loader image by wrapping each code segment or memory block in an ArmChunk and
 * appending it to the base chunk list. Data puts a 32-byte header in front of the base class's
 * serialized chunks. The header holds the header size, the payload size in bytes and a
 * DaviesMeyerHash of the chunk bytes, padded with zeros. Both the header and the chunk bytes are
 * built on the first read of Data and then cached, so every chunk must be added before Data is
 * first read.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Format byte array in the chunk loader format
    /// </summary>
    /// <remarks>
    /// Format of ARM chunk loader:
    /// [0-31]      Header (header size, data size, hash, padding)
    /// [32-..]     Chunks
    /// </remarks>
    public class ArmChunkLoaderFormat : LoaderFormat
    {
        /// <summary>
        /// When false, Data returns only the cached chunk bytes, without the 32-byte header.
        /// </summary>
        public bool IncludeHeader { get; set; }

        private const int HeaderSize = 32;	//Hard coded at 32 corresponding to 8 words of 4 bytes. (Even on 16 bit platform)
        /// <summary>
        /// Caches base.Data on the first read of Data, so later reads reuse it.
        /// </summary>
        private readonly List<byte> data = new List<byte>();
        private readonly List<byte> header = new List<byte>();

        internal ArmChunkLoaderFormat()
        {
            IncludeHeader = true;
        }

        public override short Checksum { get { throw new System.NotImplementedException(); } }

        public override short EndMarker { get { throw new System.NotImplementedException(); } }

        public override byte[] Data
        {
            get
            {
                if (header.Count == 0)
                {
                    // Header word 0 is the header size, written in the machine's byte order by
                    // BitConverter.
                    header.AddRange(System.BitConverter.GetBytes(HeaderSize));
                    // Payload size in bytes, taken as four bytes per word: chunks of 10 and 6
                    // words give 64.
                    var size = Chunks.Select(c => c.SizeInWords).Sum() * 4;
                    header.AddRange(System.BitConverter.GetBytes(size));
                    header.AddRange(ComputeChecksum());
                    // At this point the header holds two 4-byte words plus the hash bytes; zeros
                    // fill it up to 32, so a 16-byte hash gets 8 padding bytes.
                    var remainingHeaderSize = header.Count;
                    header.AddRange(new byte[HeaderSize - remainingHeaderSize]);
                }

                if (data.Count == 0)
                {
                    data.AddRange(base.Data);
                }

                var result = new List<byte>();

                if (IncludeHeader)
                {
                    result.AddRange(header);
                }

                result.AddRange(data);
                return result.ToArray();
            }
        }

        public int TotalLength
        {
            // Reads bytes 4-7 of Data, which are the header's payload-size word when IncludeHeader
            // is true.
            get { return System.BitConverter.ToInt32(Data, 4); }
        }

        private IEnumerable<byte> ComputeChecksum()
        {
            var hasher = new DaviesMeyerHash();
            // Hashes the chunks' own byte arrays joined in chunk order.
            var chunks = Chunks.SelectMany(c => c.Data as byte[]).ToArray();
            return hasher.ComputeHash(chunks);
        }

        internal override void Format(IEnumerable<CodeSegment> segments)
        {
            foreach (var segment in segments)
            {
                // Chunks are appended and nothing is cleared, so repeated calls add to the
                // existing list.
                AddChunk(new ArmChunk(segment));
            }
        }

        public override void Format(IEnumerable<MemoryBlock> blocks)
        {
            foreach (MemoryBlock block in blocks)
            {
                Format(block);
            }
        }

        public override void Format(MemoryBlock block)
        {
            AddChunk(new ArmChunk(block));
        }

        public override void Parse(byte[] data)
        {
            throw new System.NotImplementedException();
        }

        public override int ParseAndAdvanceIndex(byte[] data, int globalOffset)
        {
            throw new System.NotImplementedException();
        }
    }
}
