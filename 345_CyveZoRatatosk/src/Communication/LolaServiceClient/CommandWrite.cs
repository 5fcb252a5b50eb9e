/*
 * Builds a write command whose payload is the given bytes. The first packet carries the 8-byte
 * header with the payload length; every later packet carries a two-byte continuation header, and
 * one memory space gets a pause before a chunk.
 */
using System;
using System.Linq;
using System.Threading;
using SpaceMarker = CyveZo.Ratatosk.SpaceMarker;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal class CommandWrite : Command
    {
        public CommandWrite(MemoryInfo memoryInfo, int address, byte[] data)
            : base(LolaOperation.Write, memoryInfo, address, data, data.Length, LolaProgressType.Write)
        {
        }

        protected override byte[] GetCommandHeader(int index)
        {
            if (index == 0)
            {
                return new byte[] { (byte)((byte)Operation | 0x40), (byte)Space }
                    .Concat(BitConverter.GetBytes((ushort)Data.Length))
                    .Concat(BitConverter.GetBytes((uint)Address)).ToArray();
            }

            // The two bytes match ContinuationPacketHeaderSize, which GetChunks relies on to step
            // through the payload.
            return new byte[] { 0x80, 0 };
        }

        public override void BeforeWriteChunk(int chunkCounter)
        {
            // Waits 100 ms only when the space equals 0x40 and chunkCounter is 1; all other spaces
            // and chunks proceed without delay.
            if (Space == (SpaceMarker)0x40 && chunkCounter == 1)
            {
                Thread.Sleep(100);
            }
        }

        public override string ToString()
        {
            return $"[Write] MemorySpace: {Space}, Address: 0x{Address:X4}, Length: {Length}, WordSize: {WordSize}";
        }
    }
}
