/*
 * A two-byte command that holds only the operation byte, with bit 0x40 set, and the memory space.
 * It overrides GetChunks so that this header goes out as one chunk, which skips the base word-size
 * check and the alignment.
 */
using System.Collections.Generic;
using SpaceMarker = CyveZo.Ratatosk.SpaceMarker;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal class CommandWriteRequest : Command
    {
        private const int PacketSize = 2;

        public CommandWriteRequest(MemoryInfo memoryInfo)
            : base(LolaOperation.WriteRequest, memoryInfo, 0, null, PacketSize, LolaProgressType.None)
        {
        }

        protected override byte[] GetCommandHeader(int index)
        {
            return new byte[] { (byte)((byte)Operation | 0x40), (byte)Space };
        }

        public override IEnumerable<Chunk> GetChunks(int maxChunkSize)
        {
            // Only the two header bytes must fit, so any maxChunkSize of 2 or more works whatever
            // the WordSize is.
            if (maxChunkSize < PacketSize)
            {
                throw new LolaException($"Invalid max chunk size: {maxChunkSize}, should be at least {PacketSize} bytes");
            }

            var header = GetCommandHeader(0);
            yield return new Chunk(header.Length, header);
        }

        public override string ToString()
        {
            return $"[WriteRequest] MemorySpace: {Space}";
        }
    }
}
