using NLog;
using CyveZo.Ratatosk.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents a specific page (usually a range of 16 bytes, but configurable) in the internal non-volatile memory fitting block.
    /// </summary>
    public class FittingBlockPage
    {
        /// <summary>
        /// Gets whether this page is read only or if it can also be written.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// Gets the page number within the fitting block.
        /// </summary>
        /// <remarks>The actual end address of this page is determined by the used platform.</remarks>
        public int PageNumber { get; private set; }

        /// <summary>
        /// Gets the byte length of the page.
        /// </summary>
        /// <remarks>The actual end address of this page is determined by the used platform.</remarks>
        public int PageSize { get; private set; }

        /// <summary>
        /// Gets the byte offset relative the start of the fitting block where this page is started.
        /// </summary>
        public int Offset { get { return PageNumber * PageSize; } }

        /// <summary>
        /// Gets the fitting block where this page is encapsulated.
        /// </summary>
        public FittingBlock FittingBlock { get; private set; }

        /// <summary>
        /// Gets whether a previously run <see cref="Load"/> operation has had its data changed or not.
        /// </summary>
        public bool IsDirty { get { return !this.IsReadOnly && !cachedData.SequenceEqual(this.PageData); } }

        /// <summary>
        /// Returns the page data bytes.
        /// </summary>
        public byte[] PageData { get { return this.FittingBlock.GetRange(this.Offset, this.PageSize); } }

        /// <summary>
        /// Snapshot of the page bytes taken at the last Load or Write; IsDirty compares the live
        /// bytes against it, so a page never loaded counts as dirty unless it is empty.
        /// </summary>
        private List<byte> cachedData = new List<byte>();

        internal FittingBlockPage(FittingBlock fittingBlock, int pageNumber, int pageSize)
            : this(fittingBlock, pageNumber, pageSize, false)
        {
        }

        internal FittingBlockPage(FittingBlock fittingBlock, int pageNumber, int pageSize, bool readOnly)
        {
            if (fittingBlock == null)
            {
                throw new ArgumentNullException("fittingBlock");
            }

            this.FittingBlock = fittingBlock;
            this.PageNumber = pageNumber;
            this.PageSize = pageSize;

            this.IsReadOnly = readOnly;
        }

        internal void Write(Channel channel)
        {
            if (!this.IsReadOnly && this.IsDirty)
            {
                // The device address skips the block's MinimumSize ahead of the page area, so page
                // 2 of size 16 at StartAddress 0x100 with MinimumSize 4 is written at 0x100 + 4 +
                // 32 = 0x124.
                var startAddress = this.FittingBlock.StartAddress + this.FittingBlock.MinimumSize + this.Offset;
                var bytes = this.PageData;
                channel.Write("Nvram", startAddress, bytes);
                // Re-snapshotting after the write clears IsDirty, so a second Write call with no
                // edits sends nothing.
                this.Load();
            }
        }
        internal void Load()
        {
            // Clear before AddRange so the snapshot holds exactly one page of bytes and does not
            // grow on repeated loads.
            this.cachedData.Clear();
            this.cachedData.AddRange(this.PageData);
        }
    }
}
