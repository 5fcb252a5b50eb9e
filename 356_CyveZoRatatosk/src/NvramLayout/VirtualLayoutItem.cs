using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Layout item with no size on it own. The size is defined by its content: the items grouped under this item.
    /// </summary>
    public class VirtualLayoutItem : LayoutItem
    {
        /// <summary>
        /// Gets the start address of data.
        /// </summary>
        public int DataStartAddress
        {
            get
            {
                // Data starts after the length header, e.g. start address 100 with a 2-byte header
                // gives data at 102.
                return StartAddress + Header.Count;
            }
        }

        /// <summary>
        /// Gets the logical end address.
        /// </summary>
        public int DataEndAddress
        {
            get
            {
                // The end is measured from StartAddress, not from the data start, so Size includes
                // the header.
                return StartAddress + Size;
            }
        }

        /// <summary>
        /// Gets the list holding the layout items sorted by start address.
        /// </summary>
        /// <value>
        /// The sorted layout items.
        /// </value>
        public IEnumerable<LayoutItem> SortedLayoutItems
        {
            // Sorted on every access; the stored list keeps insertion order.
            get { return layoutItems.OrderBy(i => i.StartAddress); }
        }

        /// <summary>
        /// Gets the first item that start at the lowest address.
        /// </summary>
        public LayoutItem FirstItem
        {
            get { return SortedLayoutItems.FirstOrDefault(); }
        }

        /// <summary>
        /// Gets the last item that start at the highest address.
        /// </summary>
        public LayoutItem LastItem
        {
            get { return SortedLayoutItems.LastOrDefault(); }
        }

        /// <summary>
        /// Gets/sets the size of this layout item.
        /// </summary>
        public override int Size
        {
            get { return base.Size; }
            set
            {
                //Verify that current items can fit in the new size of this item.
                if (value != Size && LastItem != null && StartAddress + value < LastItem.StartAddress + LastItem.Size)
                {
                    throw new LayoutException("The new size is not compatible with current structure.");
                }

                base.Size = value;
            }
        }

        /// <summary>
        /// Gets/sets the address pointing to the start of this item in the Memory Space.
        /// </summary>
        public override int StartAddress
        {
            get { return base.StartAddress; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException(Resources.NonNegativeNumberRequired, "StartAddress");
                }

                //Verify that current items can fit in the new start address of this item.
                if (StartAddress != value && SortedLayoutItems.Any())
                {
                    // The new start plus the minimum size must not pass the first child, and the
                    // new end must still cover the last child.
                    if (value + MinimumSize > FirstItem.StartAddress || value + Size < LastItem.StartAddress + LastItem.Size)
                    {
                        throw new LayoutException("The new start address is not compatible with current structure");
                    }
                }

                base.StartAddress = value;
            }
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="VirtualLayoutItem"/>.
        /// </summary>
        protected VirtualLayoutItem()
            : this("VirtualLayoutItem", 0, 2)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="VirtualLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="startAddress">Start address in the Memory Space.</param>
        /// <param name="size">Size in words of the layout item.</param>
        public VirtualLayoutItem(string name, int startAddress, int size)
            : this(name, startAddress, size, false)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="VirtualLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="startAddress">Start address in the Memory Space.</param>
        /// <param name="size">Size in words of the layout item.</param>
        /// <param name="ignoreCrc">Set to true to indicate that CRC for this item should be ignored.</param>
        public VirtualLayoutItem(string name, int startAddress, int size, bool ignoreCrc)
            : base(name, startAddress, size, ignoreCrc, false)
        {
            // This layout item do not hold custom data but when serialized its nodes lack the attribute tag. 
            // This mean that when deserializing this class value are assume to be of it base class B rather than
            // this class A. The code below is to force everything going into file (for reading) as being of class A.
            ignoreCustomDataForRead = true;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="VirtualLayoutItem"/>.
        /// </summary>
        /// <param name="row">The row in the database with all the information needed to create the item.</param>
        protected VirtualLayoutItem(DataRow row)
            : base(row, false)
        {
            // This layout item do not hold custom data but when serialized its nodes lack the attribute tag. 
            // This mean that when deserializing this class value are assume to be of it base class B rather than
            // this class A. The code below is to force everything going into file (for reading) as being of class A.
            ignoreCustomDataForRead = true;
        }

        protected List<LayoutItem> layoutItems = new List<LayoutItem>();

        /// <summary>
        /// The logger name differs from the class name; log filters must match the name given here.
        /// </summary>
        internal static Logger logger = LogManager.GetLogger("Ratatosk.StorageLayout.FittingBlock");

        /// <summary>
        /// Adds a child layout item.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(LayoutItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Given item is null");
            }

            // Validation runs before the item is added, so a rejected item leaves the group
            // unchanged.
            ValidateLayoutItem(item);

            layoutItems.Add(item);

            // The group is moved so its header sits just before the lowest child, bypassing the
            // StartAddress setter checks.
            base.StartAddress = FirstItem.StartAddress - Header.Count;

            // Subscribing lets the group reject growth of its last child past the data end.
            item.SizeIncreased += SizeIncreasedHandler;
        }

        private void SizeIncreasedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            LayoutItem item = sender as LayoutItem;

            // Only the last child is checked; growth of an inner child into its neighbour is not
            // caught here.
            if (item == LastItem && DataEndAddress < LastItem.StartAddress + LastItem.Size)
            {
                throw new LayoutException("The size of the last layout item {0} has been increased too much.", item.DisplayName);
            }
        }

        /// <summary>
        /// Validate if the given layout item can be added before doing so.
        /// </summary>
        /// <param name="item">The item to validate.</param>
        protected virtual void ValidateLayoutItem(LayoutItem item)
        {
            // When attached to a storage layout, the child must already be registered there under
            // the same display name and be that same instance.
            if (StorageLayout != null && StorageLayout.LayoutItems.Values.FirstOrDefault(v => v.DisplayName == item.DisplayName) != item)
            {
                throw new LayoutException("LayoutItem {0} should have been added to the same storagelayout first.", item.DisplayName);
            }

            if (MemorySpace != item.MemorySpace)
            {
                throw new LayoutException("LayoutItem {0} (memory space={1}) is not in the same memory space {2}.", item.DisplayName, item.MemorySpace, MemorySpace);
            }

            // Display names must be unique within the group, since the index lookup below finds
            // the new item by name.
            if (layoutItems.Any(it => it.DisplayName == item.DisplayName))
            {
                throw new LayoutException(Resources.DuplicateLayoutItem, item.DisplayName);
            }

            // create new sorted list including the new item, so that we can ensure that the
            // span from the first item to the end of the last item fits in the data area of this item
            var sorted = layoutItems.Concat(new LayoutItem[] { item }).OrderBy(i => i.StartAddress).Select((si, index) => new { Index = index, Item = si }).ToArray();

            LayoutItem first = sorted.First().Item;
            LayoutItem last = sorted.Last().Item;
            // The span from the first child to the end of the last must fit in Size minus the
            // header, e.g. Size 20 with a 2-byte header allows 18 words.
            if (last.StartAddress + last.Size - first.StartAddress > Size - Header.Count)
            {
                throw new LayoutException("LayoutItem {0} (size={1}, start address={2}) can not be fitted in this LayoutItem (size={3}, start address={4})", item.DisplayName, item.Size, item.StartAddress, Size, StartAddress);
            }

            int index2 = sorted.FirstOrDefault(s => s.Item.DisplayName == item.DisplayName).Index;
            // Only the immediate neighbours in start-address order are checked, which is enough
            // while existing children never overlap.
            if (index2 > 0 && IsOverlapping(sorted[index2 - 1].Item, item))
            {
                throw new LayoutException("LayoutItem {0} (size={1}, start address={2}) is overlapping with neighbour item(s)", item.DisplayName, item.Size, item.StartAddress);
            }

            if (index2 < sorted.Length - 1 && IsOverlapping(item, sorted[index2 + 1].Item))
            {
                throw new LayoutException("LayoutItem {0} (size={1}, start address={2}) is overlapping with neighbour item(s)", item.DisplayName, item.Size, item.StartAddress);
            }
        }

        private static bool IsOverlapping(LayoutItem l1, LayoutItem l2)
        {
            // Overlap means l2 starts inside l1, so l1 must be the item with the lower or equal
            // start address.
            return l2.StartAddress >= l1.StartAddress && l2.StartAddress < l1.StartAddress + l1.Size && l1.MemorySpace == l2.MemorySpace;
        }

        /// <summary>
        /// Remove layout item for this group.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public void Remove(LayoutItem item)
        {
            if (item == null)
            {
                // A null item is ignored rather than rejected, unlike Add.
                return;
            }

            layoutItems.Remove(item);

            item.SizeIncreased -= SizeIncreasedHandler;

            if (FirstItem != null)
            {
                // With the last child removed the group keeps its old start address.
                base.StartAddress = FirstItem.StartAddress - Header.Count;
            }
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void ClearAllItems()
        {
            // Unlike Remove, the start address is left as it is after clearing.
            foreach (LayoutItem l in layoutItems)
            {
                l.SizeIncreased -= SizeIncreasedHandler;
            }

            layoutItems.Clear();
        }

        /// <summary>
        /// Query for a specific item in this group.
        /// </summary>
        /// <param name="item">The item to find.</param>
        /// <returns>The found item, null if not found.</returns>
        public LayoutItem FindItem(LayoutItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return layoutItems.FirstOrDefault(item.Equals);
        }

        /// <summary>
        /// Called after data has been read from the memory space.
        /// </summary>
        public override void AfterRead()
        {
            foreach (LayoutItem item in SortedLayoutItems)
            {
                // Each child gets a byte-sized memory block cut from this item's data at its
                // offset past the header.
                MemoryBlock mb = MemoryBlock.CreateFromData(new MemorySpace(MemorySpace, 1), item.StartAddress, GetRange(item.StartAddress - DataStartAddress, item.Size));
                item.Read(mb);
            }
        }

        /// <summary>
        /// Copies the data inside the given item. The given item must be a direct child.
        /// </summary>
        /// <param name="item">The item containing the data to copy.</param>
        /// <exception cref="System.ArgumentNullException">item;Given item is null</exception>
        /// <exception cref="LayoutException">Thrown if the given item is not stored in this instance of <see cref="VirtualLayoutItem"/>.</exception>
        public virtual void CopyDataInto(LayoutItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Given item is null");
            }

            if (FindItem(item) == null)
            {
                throw new LayoutException("Unknown item (name:{0}, address:{1})", item.DisplayName, item.StartAddress);
            }

            // A child with its own length header gets all remaining data from its offset, since
            // its true size is only known after reading that header.
            int size = item.IncludeLength ? RawContent.Count - (item.StartAddress - DataStartAddress) : item.Size;

            LogTrace("Copying data into: {0} (size={1}, address={2})", item.DisplayName, size, item.StartAddress);

            MemoryBlock mb = MemoryBlock.CreateFromData(new MemorySpace(MemorySpace, 1), item.StartAddress, Skip(item.StartAddress - DataStartAddress).Take(size).ToArray());

            item.Read(mb);
        }

        /// <summary>
        /// Called before data is written to the memory space.
        /// </summary>
        public override void BeforeWrite()
        {
            // Each child encodes itself before its bytes are copied in, and the base call runs
            // last so it sees the combined data.
            foreach (LayoutItem item in SortedLayoutItems)
            {
                item.BeforeWrite();
                SetRange(item.StartAddress - DataStartAddress, item.RawData);
            }
            base.BeforeWrite();
        }

        /// <summary>
        /// Copies the data from the given <see cref="LayoutItem"/> into the internally stored <see cref="LayoutItem"/>. The given item must be a direct child of this item.
        /// </summary>
        /// <param name="item">The source of the data.</param>
        /// <exception cref="System.ArgumentNullException">item;Given item is null</exception>
        /// <exception cref="LayoutException"></exception>
        public virtual void CopyDataFrom(LayoutItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Given item is null");
            }

            if (FindItem(item) == null)
            {
                throw new LayoutException("Unknown item (name:{0}, address:{1})", item.DisplayName, item.StartAddress);
            }

            // Only the given child is encoded and copied; the group's own BeforeWrite is not run.
            item.BeforeWrite();
            SetRange(item.StartAddress - DataStartAddress, item.RawData);
        }

        private static void LogTrace(string msg, params object[] args)
        {
            logger.Trace("I " + msg, args);
        }
    }
}
