/*
 * Keeps an ordered list of chunks for one loader image and turns them to and from bytes, while the
 * subclasses chosen by CreateLoader do the format-specific Format, Parse and checksum work. Chunks
 * enter only through AddChunk, which turns away any chunk whose word range meets one already held
 * in the same memory space. Data joins every chunk's bytes in the order they were added, and Size,
 * Chunks and ChunksAsMemoryBlocks each build a new result from the current list on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    public abstract class LoaderFormat : IDisposable
    {
        /// <summary>
        /// Insertion order is kept; it sets the order of bytes in Data and of items in Chunks and
        /// ChunksAsMemoryBlocks.
        /// </summary>
        private readonly List<Chunk> chunks;
        public short NumberOfChunks { get { return (short)chunks.Count; } }
        public Chunk this[int index]
        {
            get
            {
                // Valid indexes run from 0 to NumberOfChunks minus one, so an empty loader throws
                // for every index.
                if (index < 0 || index >= NumberOfChunks)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return chunks[index];
            }
        }
        public Chunk[] Chunks 
        { 
            get 
            {
                // ToArray hands out a new array, so callers cannot add or remove chunks through
                // it, though the chunk objects themselves are shared.
                return chunks.ToArray();
            } 
        }
        public virtual int Size
        {
            get
            {
                // Size builds the whole Data array just to read its length.
                return Data.Length;
            }
        }
        public virtual Byte[] Data
        {
            get
            {
                // Two passes: the first gathers each chunk's bytes and sums their lengths so one
                // array of the exact size can be made; the second copies them in back to back.
                // With chunks of 6 and 10 bytes the result is 16 bytes, the second chunk starting
                // at offset 6. No chunks give an empty array.
                int totalLength = 0;
                List<Byte[]> chunkBuffers = new List<byte[]>();

                foreach (var chunk in this.chunks)
                {
                    Byte[] bytes = (Byte[])chunk.Data;
                    chunkBuffers.Add(bytes);
                    totalLength += bytes.Length;
                }

                Byte[] data = new Byte[totalLength];
                int writePosition = 0;
                foreach (Byte[] chunkBytes in chunkBuffers)
                {
                    chunkBytes.CopyTo(data, writePosition);
                    writePosition += chunkBytes.Length;
                }

                return data;
            }
        }
        public ReadOnlyCollection<MemoryBlock> ChunksAsMemoryBlocks
        {
            get
            {
                return new ReadOnlyCollection<MemoryBlock>((from chunk in chunks select chunk.ToMemoryBlock()).ToList());
            }
        }

        /// <summary>
        /// The given byte runs one after the other, as the checksums cover them.
        /// </summary>
        protected static IEnumerable<byte> Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part);
        }

        public virtual int Checksum32 { get { throw new NotImplementedException("The 32 bit checksum is only implemented from C5 onwards"); } }
        public abstract short Checksum { get; }
        public abstract short EndMarker { get; }

        internal LoaderFormat()
        {
            chunks = new List<Chunk>();
        }

        public static LoaderFormat CreateLoader(ProcessorType processor)
        {
            // Any processor type without a case here throws NotSupportedException.
            switch (processor)
            {
                case ProcessorType.Coyote3:
                    return new Coyote3LoaderFormat();
                case ProcessorType.Coyote4:
                    return new Coyote3LoaderFormat();
                case ProcessorType.Coyote5:
                case ProcessorType.Coyote5P:
                    return new Coyote5LoaderFormat();
                case ProcessorType.Coyote6:
                    return new C7LoaderFormat();
                case ProcessorType.ArmChunk:
                    return new ArmChunkLoaderFormat();
                default:
                    throw new NotSupportedException();
            }
        }

        internal abstract void Format(IEnumerable<CodeSegment> segments);

        public abstract void Format(IEnumerable<MemoryBlock> blocks);
        public abstract void Format(MemoryBlock block);

        public abstract void Parse(Byte[] data);

        public abstract int ParseAndAdvanceIndex(Byte[] data, int globalOffset);

        internal virtual void AddChunk(Chunk chunk)
        {
            // The new chunk is compared with every chunk already held; on the first overlap it
            // throws and the new chunk is not added.
            foreach (var c in chunks)
            {
                if (ChunksOverlaps(c, chunk))
                {
                    throw new FirmwareException(Resources.OverlappingChunks, c.MemorySpace.Name, c.Address, chunk.Address);
                }
            }

            chunks.Add(chunk);
        }

        private static bool ChunksOverlaps(Chunk c1, Chunk c2)
        {
            // Chunks in different memory spaces never clash, even at equal addresses.
            if (c1.MemorySpace != c2.MemorySpace)
            {
                return false;
            }

            int c1Start = c1.Address;
            int c2Start = c2.Address;
            int c1End = c1.Address + c1.SizeInWords;
            int c2End = c2.Address + c2.SizeInWords;


            // Ranges are half-open, [Address, Address + SizeInWords). A chunk at 0x10 of 4 words
            // covers 0x10 to 0x13, so one starting at 0x14 is allowed while one at 0x13 overlaps.
            return (c1Start <= c2Start && c2Start < c1End) || (c2Start <= c1Start && c1Start < c2End);
        }

        public virtual void ClearChunks()
        {
            chunks.Clear();
        }

        /// <summary>
        /// The base class holds nothing to release; subclasses override this to free their own
        /// resources.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            return;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
