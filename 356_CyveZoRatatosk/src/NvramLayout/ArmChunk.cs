/*
 * Builds ArmFlash chunks from a code segment or a memory block, and turns a chunk back into a
 * byte-based memory block. Both converting constructors run the parameterless one first, so the
 * memory space and base arguments are set before the address and data are filled in.
 */
using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    public class ArmChunk : Chunk
    {
        private const string ArmFlashName = "ArmFlash";

        internal ArmChunk()
            : base(new FixedSizeMemorySpace(ArmFlashName, 4, 262144, 1024), 0)
        {
        }

        internal ArmChunk(CodeSegment segment)
            : this()
        {
            if (segment == null) throw new ArgumentNullException("segment");
            if (segment.MemorySpace.Name != ArmFlashName) throw new ArgumentException("Memory space had to be ArmFlash");
            Address = segment.StartAddress;
            // Each segment element is cast to int and written as four bytes in BitConverter's
            // machine byte order. Three elements therefore give a twelve-byte TypedData.
            TypedData = new byte[segment.Data.Length*4];
            for (int i = 0; i < segment.Data.Length; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes((int) segment.Data.GetValue(i)), 0, TypedData, i*4, 4);
            }
        }

        internal ArmChunk(MemoryBlock mb)
            : this()
        {
            if (mb == null) throw new ArgumentNullException("mb");
            if (mb.MemorySpace.Name != ArmFlashName) throw new ArgumentException("Memory space had to be ArmFlash");
            Address = mb.Address;
            TypedData = mb.GetBytes();
        }

        public override MemoryBlock ToMemoryBlock()
        {
            return new MemoryBlock8(MemorySpace, Address, TypedData);
        }
    }
}
