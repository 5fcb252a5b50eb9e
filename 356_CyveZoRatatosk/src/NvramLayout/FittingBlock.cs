using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The part of the NVRAM holding the fitting: a group of layout items whose data is written page by page,
    /// only the pages that changed since they were last read or written.
    /// </summary>
    public class FittingBlock : VirtualLayoutItem
    {
        private const int DefaultPageSize = 256;

        private readonly List<FittingBlockPage> pages = new List<FittingBlockPage>();

        protected FittingBlock()
            : this("FittingBlock", 0, DefaultPageSize, DefaultPageSize)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="FittingBlock"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="startAddress">Start address in the memory space.</param>
        /// <param name="size">Size in bytes, header included.</param>
        /// <param name="pageSize">Size in bytes of a page.</param>
        public FittingBlock(string name, int startAddress, int size, int pageSize)
            : base(name, startAddress, size)
        {
            if (pageSize <= 0) { throw new ArgumentOutOfRangeException("pageSize"); }

            PageSize = pageSize;
            CreatePages();
        }

        /// <summary>
        /// The size in bytes of a page.
        /// </summary>
        public int PageSize { get; private set; }

        public int NumberOfPages
        {
            get { return pages.Count; }
        }

        /// <summary>
        /// The whole pages of the data, in order.
        /// </summary>
        public ReadOnlyCollection<FittingBlockPage> Pages
        {
            get { return pages.AsReadOnly(); }
        }

        /// <summary>
        /// Page numbers, each followed by "r" when the page is read-only.
        /// </summary>
        public string PageInfo
        {
            get { return string.Join(",", pages.Select(p => p.PageNumber + (p.IsReadOnly ? "r" : string.Empty))); }
        }

        public bool HasReadOnlyPages
        {
            get { return pages.Any(p => p.IsReadOnly); }
        }

        public override int Size
        {
            get { return base.Size; }
            set
            {
                base.Size = value;
                if (PageSize > 0)
                {
                    CreatePages();
                }
            }
        }

        /// <summary>
        /// Marks the given pages read-only: they are never written.
        /// </summary>
        public void SetReadOnlyPages(IEnumerable<int> pageNumbers)
        {
            foreach (int number in pageNumbers)
            {
                pages[number].IsReadOnly = true;
            }
        }

        private void CreatePages()
        {
            pages.Clear();
            int dataSize = RawContent.Count;
            for (int number = 0; (number + 1) * PageSize <= dataSize; number++)
            {
                pages.Add(new FittingBlockPage(this, number, PageSize));
            }
        }

        public override void AfterRead()
        {
            base.AfterRead();
            foreach (FittingBlockPage page in pages)
            {
                page.Load();
            }
        }

        /// <summary>
        /// Writes the pages that changed.
        /// </summary>
        public override void Write(Channel channel)
        {
            if (channel == null) { throw new ArgumentNullException("channel"); }

            BeforeWrite();
            foreach (FittingBlockPage page in pages)
            {
                page.Write(channel);
            }
        }
    }
}
