/*
 * Base class for memory commands that must be split into packets no larger than a size the caller
 * gives. Each command holds an operation, memory info, address, optional payload and a progress
 * type. GetChunks builds the packets: the first one gets the subclass header for index 0 plus
 * word-aligned payload, and each later one gets a shorter continuation header and resumes at the
 * payload offset where the previous packet stopped. BeforeWriteChunk is a hook that subclasses can
 * override to act before each chunk is written.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceMarker = CyveZo.Ratatosk.SpaceMarker;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal abstract class Command
    {
        private const int FirstPacketHeaderSize = 8;
        private const int ContinuationPacketHeaderSize = 2;

        /// <summary>
        /// Must return exactly FirstPacketHeaderSize bytes for index 0 and
        /// ContinuationPacketHeaderSize bytes otherwise, because GetChunks advances its payload
        /// offset by chunk length minus those sizes; a header of any other length makes later
        /// chunks skip or repeat bytes.
        /// </summary>
        protected abstract byte[] GetCommandHeader(int index);

        protected LolaOperation Operation { get; }

        public MemoryInfo MemoryInfo { get; }

        protected int Address { get; }

        protected byte[] Data { get; }

        protected SpaceMarker Space => MemoryInfo.MemoryType;

        protected int WordSize => MemoryInfo.WordSize;

        public int Length { get; }

        public LolaProgressType LolaProgress { get; }

        public string Name => Operation.ToString();

        protected Command(LolaOperation operation, MemoryInfo memoryInfo, int address, byte[] data, int length, LolaProgressType lolaProgress)
        {
            Operation = operation;
            MemoryInfo = memoryInfo ?? throw new System.ArgumentNullException(nameof(memoryInfo));
            Address = address;
            Data = data;
            Length = length;
            LolaProgress = lolaProgress;
        }

        public virtual void BeforeWriteChunk(int chunkCounter)
        {
        }

        public virtual IEnumerable<Chunk> GetChunks(int maxChunkSize)
        {
            if (maxChunkSize < FirstPacketHeaderSize + WordSize)
            {
                throw new LolaException($"Invalid max chunk size: {maxChunkSize}, should be at least {FirstPacketHeaderSize + WordSize} bytes");
            }

            // Payload room per packet is rounded down to whole words, e.g. maxChunkSize 20 and
            // WordSize 4 give (20-8)/4*4 = 12 for the first packet and (20-2)/4*4 = 16 for the
            // others, so 30 data bytes yield chunks of 20, 18 and 4 bytes.
            var maxChunkSizeAlignedFirstPacket = (maxChunkSize - FirstPacketHeaderSize) / WordSize * WordSize;
            var maxChunkSizeAlignedContinuationPackets = (maxChunkSize - ContinuationPacketHeaderSize) / WordSize * WordSize;

            var headerSize = FirstPacketHeaderSize;
            var dataLength = Data?.Length ?? 0;
            var index = 0;
            // The do-while always yields at least one chunk, so a command with null or empty Data
            // still sends its header on its own and then stops.
            do
            {
                var dataSize = index == 0 ? maxChunkSizeAlignedFirstPacket : maxChunkSizeAlignedContinuationPackets;
                var chunk = GetCommandBytes(index, dataSize);
                yield return new Chunk(headerSize, chunk);

                // index is the offset into Data; the final chunk takes whatever is left, which may
                // be shorter than the aligned size.
                index += chunk.Length - headerSize;
                headerSize = ContinuationPacketHeaderSize;
            }
            while ((dataLength > 0) && (index < dataLength));
        }

        private byte[] GetCommandBytes(int index, int maxChunkSize)
        {
            var header = GetCommandHeader(index);

            if (Data != null)
            {
                var chunkData = Data.Skip(index).Take(maxChunkSize).ToArray();
                return header.Concat(chunkData).ToArray();
            }

            return header;
        }

        public class Chunk
        {
            public int HeaderSize { get; }

            public byte[] Data { get; }

            public Chunk(int headerSize, byte[] data)
            {
                HeaderSize = headerSize;
                Data = data;
            }

            public override string ToString()
            {
                return $"HeaderSize: {HeaderSize}, Data-Length: {Data.Length}";
            }
        }
    }
}
