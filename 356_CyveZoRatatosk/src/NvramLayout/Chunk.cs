/*
 * Base for NVRAM loader chunks, which are byte-backed memory blocks built by appending header and
 * payload bytes to TypedData in order. Subclasses override DataOffset and SizeInWords to describe
 * their header, and ToMemoryBlock to turn the payload back into a typed block.
 */
using System;
using System.Text;

namespace CyveZo.Ratatosk.NvramLayout
{
    public abstract class Chunk : MemoryBlock8
    {
        public virtual int SizeInWords
        {
            get
            {
                if (this.TypedData == null)
                {
                    return 0;
                }

                // Counts every byte, header included, in whole words; for example, 10 bytes in a
                // 2-byte space give 5.
                return this.TypedData.Length / this.MemorySpace.WordSize;
            }
            set
            {

            }
        }

        public static int MinimumSize { get { return 0; } }
        public virtual int DataOffset
        {
            get;
        }

        internal Chunk() : base(new FixedSizeMemorySpace("Nvram", 1), 0, null)
        {

        }
        
        protected Chunk(MemorySpace memorySpace, int address) : base(memorySpace, address, null)
        {
           
        }

        /// <summary>
        /// Copies the old bytes into a new array and puts values after them, so the byte layout
        /// follows the order of calls.
        /// </summary>
        protected void AppendData(params byte[] values)
        {
            var newData = new byte[this.TypedData.Length + values.Length];
            Array.Copy(this.TypedData, newData, this.TypedData.Length);
            Array.Copy(values, 0, newData, this.TypedData.Length, values.Length);
            this.TypedData = newData;                        
        }

        protected void AppendData(Int16 value)
        {
            AppendData(BitConverter.GetBytes(value));
        }

        protected void AppendData(Int32 value)
        {
            AppendData(BitConverter.GetBytes(value));
        }

        protected void ClearData()
        {
            this.TypedData = new byte[0];
        }

        public abstract MemoryBlock ToMemoryBlock();

    }
}
