/*
 * Builds a read request: a single 8-byte packet holding the operation byte with bit 0x40 set, the
 * memory space, a 16-bit length and a 32-bit address in BitConverter byte order, with no payload.
 */
using System;
using System.Linq;
using SpaceMarker = CyveZo.Ratatosk.SpaceMarker;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal class CommandRead : Command
    {
        public CommandRead(MemoryInfo memoryInfo, int address, int length)
            : base(LolaOperation.Read, memoryInfo, address, null, length, LolaProgressType.Read)
        {
        }

        protected override byte[] GetCommandHeader(int index)
        {
            if (index == 0)
            {
                return new byte[] { (byte)((byte)Operation | 0x40), (byte)Space }
                    .Concat(BitConverter.GetBytes((ushort)Length))
                    .Concat(BitConverter.GetBytes((uint)Address)).ToArray();
            }

            // Base GetChunks never asks for this, since Data is null and its loop ends after the
            // first chunk; only a direct call with a nonzero index throws here.
            throw new LolaException("Trying to create Continuation packet for Read");
        }

        public override string ToString()
        {
            return $"[Read] MemorySpace: {Space}, Address: 0x{Address:X4}, Length: {Length}, WordSize: {WordSize}";
        }
    }
}
