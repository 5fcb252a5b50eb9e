/*
 * Builds and parses the Coyote3 loader image: a 16-bit checksum, then Coyote3Chunks, then the end
 * marker bytes 128 and 0. The checksum is the high 16 bits of a SyndromeCalculator. For each chunk
 * it is fed SpaceType, Address, SizeInWords and the payload as 16-bit values, and after the last
 * chunk it is fed EndMarker. The calculator is state shared by the chunk list: ClearChunks and the
 * segment and parse paths replace it, while Format(MemoryBlock) keeps updating the existing one.
 * Segments are split into chunks of at most 255 words, and each parsed chunk has a 6-byte header.
 */
namespace CyveZo.Ratatosk.NvramLayout
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Format byte array in the Coyote3 loader format
    /// </summary>
    /// <remarks>
    /// Format of Coyote3 chunk loader:
    /// [0-1]       16 bit checksum
    /// [2-..]      Coyote3Chunk
    /// [EOF-1:EOF] 16 bit chunck consisting of 1 byte endmarker (128) and 1 byte unused (0)
    /// </remarks>
    public sealed class Coyote3LoaderFormat : LoaderFormat
    {
        /// <summary>
        /// The running checksum; it is replaced whenever the chunk list is rebuilt, so sums from
        /// earlier chunks do not carry over.
        /// </summary>
        private SyndromeCalculator calculator = new SyndromeCalculator();
        private readonly byte[] endMarker = new byte[] { 128, 0 };

        public override short EndMarker
        {
            get
            {
                // Reads the two marker bytes as a machine-order short, which gives 128 on a
                // little-endian machine.
                return BitConverter.ToInt16(endMarker, 0);
            }
        }

        public override short Checksum
        {
            get
            {
                //The checksum is taken as the high 16 bits.
                return (short)(calculator.Syndrome >> 16);
            }
        }

        public override byte[] Data
        {
            get
            {
                var data = base.Data;
                // Total size is the chunk bytes plus 4: 10 chunk bytes give a 14-byte image.
                var loader = new byte[2 + data.Length + 2]; //Checksum 2 + Data + Endmarker
                BitConverter.GetBytes(Checksum).CopyTo(loader, 0);
                data.CopyTo(loader, 2);
                endMarker.CopyTo(loader, 2+data.Length);

                return loader;
            }
        }

        internal Coyote3LoaderFormat()
            : base()
        {
        }

        internal Coyote3LoaderFormat(IEnumerable<CodeSegment> segments)
            : this()
        {
            // Formats straight away, so the instance holds chunks and a checksum as soon as it is
            // constructed.
            Format(segments);
        }

        public override void ClearChunks()
        {
            // Resets the calculator together with the chunks, so the checksum never includes
            // chunks that were removed.
            this.calculator = new SyndromeCalculator();
            base.ClearChunks();
        }

        internal override void Format(IEnumerable<CodeSegment> segments)
        {
            foreach (var segment in segments)
            {
                // One slot of WordSize bytes for each word; the unboxing casts below require the
                // elements to be boxed shorts or ints, or they throw InvalidCastException.
                byte[] orgSegmentData = new byte[segment.Data.Length * segment.MemorySpace.WordSize];
                if (segment.MemorySpace.WordSize == 2)
                {
                    for (int i = 0; i < segment.Data.Length; i++)
                    {
                        // i << 1 is the byte offset i*2 of word i.
                        BitConverter.GetBytes((short)segment.Data.GetValue(i)).CopyTo(orgSegmentData, i << 1);
                    }
                }
                else if (segment.MemorySpace.WordSize == 4)
                {
                    for (int i = 0; i < segment.Data.Length; i++)
                    {
                        BitConverter.GetBytes((int)segment.Data.GetValue(i)).CopyTo(orgSegmentData, i << 2);
                    }
                }
                else //Don't know how to handle it, as it has not been tested
                {
                    throw new ArgumentException("Only 2/4 byte spaces are unsupported");
                }

                var memorySegmentAddress = segment.StartAddress;
                // A chunk holds at most 255 words: with word size 2, 600 bytes split into 510 and
                // 90 bytes at StartAddress and StartAddress+255.
                const short CHUNK_MAX_SIZE = 255;

                var index = 0;
                while (index < orgSegmentData.Length)
                {
                    var length = CHUNK_MAX_SIZE * segment.MemorySpace.WordSize;
                    if ((length + index) > orgSegmentData.Length)
                    {
                        length = orgSegmentData.Length - index;
                    }

                    AddChunk(new Coyote3Chunk(new CodeSegment(segment.MemorySpace, memorySegmentAddress,
                        orgSegmentData.Skip(index).Take(length).ToArray())));

                    // Advances the address in words by dividing the byte length by the word size.
                    memorySegmentAddress += (((UInt16)length) / segment.MemorySpace.WordSize);
                    index += length;
                }
            }

            // The segment path does not clear earlier chunks, so repeated calls append and the
            // checksum is recomputed over all chunks.
            this.calculator = new SyndromeCalculator();
            CalculateChecksumMultipleChunks(Chunks);
        }

        public override void Parse(byte[] data)
        {
            ParseAndAdvanceIndex(data, 0);
        }

        /// <summary>
        /// Parse details.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="globalOffset">The global offset.</param>
        /// <returns></returns>
        public override int ParseAndAdvanceIndex(byte[] data, int globalOffset)
        {
            // Empty input is rejected with the same exception as null.
            if (data == null || data.Length == 0)
            {
                throw new System.ArgumentNullException("data");
            }
            // At least the 2 checksum bytes must lie past the offset.
            if (data.Length < 2 + globalOffset)
            {
                throw new LayoutException(CyveZo.Ratatosk.Properties.Resources.BadLoaderFormat);
            }

            // Starts a fresh calculator so the checksum covers only the chunks parsed here.
            this.calculator = new SyndromeCalculator(0);

            base.ClearChunks();
            int index = 2 + globalOffset;
            bool endMarkerWasFound = false;

            // Stops while two bytes still remain, so both marker bytes can be read.
            while (index <= (data.Length - endMarker.Length))
            {
                // Unlike the C7 and Coyote5 parsers, any position where the full 128, 0 pair
                // appears ends the loader, with no alignment check.
                if (data[index] == endMarker[0] && data[index + 1] == endMarker[1])
                {
                    endMarkerWasFound = true;
                    break;
                }

                var chunk = new Coyote3Chunk(data, index);
                AddChunk(chunk);
                CalculateSingleChecksum(chunk);

                // Skips the 6-byte chunk header and SizeInWords times the word size in payload
                // bytes.
                index += 6 + (chunk.SizeInWords * chunk.MemorySpace.WordSize);
            }

            if (!endMarkerWasFound)
            {
                throw new LayoutException(CyveZo.Ratatosk.Properties.Resources.BadLoaderFormat);
            }

            // Feeds the end marker after the chunks, just as the Format paths do, so built and
            // parsed checksums agree.
            calculator.Update(EndMarker);

            // Only the high 16 bits are compared with the stored checksum at the image start.
            var totalChecksum = (short)(calculator.Syndrome >> 16 & 0xFFFF); //Take high part as checksum
            if (totalChecksum != BitConverter.ToInt16(data, globalOffset))
            {
                throw new LayoutException(CyveZo.Ratatosk.Properties.Resources.BadLoaderFormat);
            }
            // Returns the absolute index just past the 2-byte end marker.
            return index + 2;
        }

        /// <summary>
        /// For C3 this is the same as <see cref="Format(MemoryBlock)"/>, exept it calculates the checksum
        /// differently. 
        /// </summary>
        /// <param name="blocks">MemoryBlocks to format to the given format</param>
        public override void Format(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }

            ClearChunks();
            foreach (var block in blocks)
            {
                AddChunk(new Coyote3Chunk(block));
            }

            // ClearChunks has just reset the calculator, so the sum covers exactly these blocks
            // and one end marker.
            CalculateChecksumMultipleChunks(Chunks);
        }

        public override void Format(MemoryBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }

            var chunk = new Coyote3Chunk(block);
            AddChunk(chunk);

            // Adds this chunk and an end marker to the existing running sum rather than
            // recomputing it from scratch.
            CalculateSingleChecksum(chunk);
            calculator.Update(EndMarker);
        }

        private void CalculateChecksumMultipleChunks(IEnumerable<Chunk> chunks)
        {
            foreach (var block in chunks)
            {
                CalculateSingleChecksum(block as Coyote3Chunk);
            }

            calculator.Update(EndMarker);
        }

        private void CalculateSingleChecksum(Coyote3Chunk chunk)
        {
            // A chunk whose SpaceType equals EndMarker is a terminator, and only its type goes
            // into the sum.
            calculator.Update(chunk.SpaceType);
            if (chunk.SpaceType == EndMarker) //Last chunk
            {
                return;
            }

            calculator.Update(chunk.Address);
            calculator.Update(chunk.SizeInWords);

            // The chunk bytes begin with the 6-byte header, so the payload loops start at offset
            // 6.
            var data = (byte[])chunk.Data;

            if (chunk.MemorySpace.WordSize == 2)
            {
                // For 2-byte spaces, each payload word is fed as one 16-bit value.
                for (int i = 6; i < data.Length; i += 2)
                {
                    calculator.Update(BitConverter.ToInt16(data, i));
                }
            }
            else
            {
                for (int i = 6; i < data.Length; i += 4)
                {
                    // 0x12345678 is fed as 0x5678 and then 0x1234; >> on an int keeps the sign, so
                    // negative words feed a sign-extended high part.
                    int val = BitConverter.ToInt32(data, i);
                    //Always take the two 16 bit chunks seperately when doing checksum, aligned on 16 bit boundaries
                    calculator.Update(val & 0x0000FFFF);
                    calculator.Update(val >> 16);
                }
            }
        }
    }
}
