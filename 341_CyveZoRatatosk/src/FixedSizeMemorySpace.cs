using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Describes a Fixed Size memory space. 
    /// Extends MemorySpace functionality with size.
    /// </summary>
    public class FixedSizeMemorySpace : MemorySpace
    {
        /// <summary>
        /// Gets or sets the size of the memory space.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public int Size { get; set; }

        /// <summary>
        /// Gets the size in bytes of the memory space.
        /// </summary>
        /// <value>
        /// The size in bytes.
        /// </value>
        public int SizeInBytes => WordSize * Size;

        /// <summary>
        /// Gets the commit order of the memory space.
        /// </summary>
        /// <value>
        /// The commit order.
        /// </value>
        public int CommitOrder { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeMemorySpace"/> class.
        /// </summary>
        /// <param name="name">The name of the memory space. This typically matches that of the chip.</param>
        /// <param name="wordSize">The size (in bytes) of a memory word. Normally 1, 2 or 4 bytes.</param>
        public FixedSizeMemorySpace(string name, int wordSize) : base(name, wordSize)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeMemorySpace"/> class.
        /// </summary>
        /// <param name="name">The name of the memory space. This typically matches that of the chip.</param>
        /// <param name="wordSize">The size (in bytes) of a memory word. Normally 1, 2 or 4 bytes.</param>
        /// <param name="size">The size, i.e. number of memory words, of the memory space.</param>
        /// <param name="pageSize">The size of a memory page. Memory blocks may not span more than one page.</param>
        public FixedSizeMemorySpace(string name, int wordSize, int size, int pageSize) : base(name, wordSize)
        {
            // Size counts words, not bytes; SizeInBytes multiplies by WordSize, e.g. 256 words of
            // 2 bytes give 512.
            Size = size;
            // Blocks in this space may not span more than one page of this size.
            PageSize = pageSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FixedSizeMemorySpace"/> class.
        /// </summary>
        /// <param name="name">The name of the memory space. This typically matches that of the chip.</param>
        /// <param name="wordSize">The size (in bytes) of a memory word. Normally 1, 2 or 4 bytes.</param>
        /// <param name="size">The size, i.e. number of memory words, of the memory space.</param>
        /// <param name="pageSize">The size of a memory page. Memory blocks may not span more than one page.</param>
        /// <param name="commitOrder">The commit order of the memory space if many memory spaces are being written simultaneously.</param>
        public FixedSizeMemorySpace(string name, int wordSize, int size, int pageSize, int commitOrder) : this(name, wordSize, size, pageSize)
        {
            // Only this constructor sets CommitOrder; the others leave it 0, and it cannot change
            // afterwards.
            CommitOrder = commitOrder;
        }

        /// <summary>
        /// Gets or sets the size of a page in this memory space.
        /// </summary>
        /// <value>
        /// The size of a page.
        /// </value>
        public int PageSize { get; set; }
    }
}
