using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Synchronizes changes with the <see cref="Blackboard"/> and calculates how these changes should be written to the target.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class serves two purposes:
    /// </para>
    /// <para>
    /// First, it provides methods for change tracking. This means that all changes to
    /// items are registered so that they can be written to the target later.
    /// </para>
    /// <para>
    /// Second, it provides methods for calculation and formatting of memory
    /// assignments based on the registered changes. All values must actually be
    /// formatted as memory blocks and packages, before they can be written to the target.
    /// </para>
    /// <para>
    /// Thus, this synchronizer is responsible for all calculation and formatting of changes in the given instance
    /// of a <see cref="Blackboard"/> object.
    /// </para>
    /// </remarks>
    [HasManualStateMaintenance]
    public class ForeignEntitySynchronizer : BlackboardSynchronizer<ForeignFirmwareVariable, ReadOnlyCollection<ForeignFirmwareVariable>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ForeignEntitySynchronizer"/> class.
        /// </summary>
        /// <remarks>
        /// While the initialization of <see cref="AllowsNull"/> may for some classes be quite evident
        /// from the signature of the overridden <see cref="Update(object, Boolean)"/> method, it is not obvious in this case,
        /// hence the explicit assignment here.
        /// </remarks>
        public ForeignEntitySynchronizer()
        {
            // A null update is ignored, not stored, so the preset is never cleared through Update.
            this.AllowsNull = false;
            this.OnlyForPreset = true;
        }

        /// <summary>
		/// Creates an instance of <see cref="ReadOnlyCollection{T}"/> containing all
		/// items as returned by <see cref="BlackboardSynchronizer{I,A}.AllItems"/>.
		/// </summary>
		/// <returns>The created object.</returns>
        public override ReadOnlyCollection<ForeignFirmwareVariable> CreateAssembledItems()
        {
            return new ReadOnlyCollection<ForeignFirmwareVariable>(AllItems);
        }

        /// <inheritdoc />
        public override void Update(object value, bool notForPreset)
        {
            // Null is silently skipped because AllowsNull is false. Any value that is not a
            // ForeignFirmwareVariable throws.
            if (value == null)
                return; // with this.AllowsNull == false

            ForeignFirmwareVariable ffvVal = value as ForeignFirmwareVariable;
            if (ffvVal == null)
                throw new ArgumentException(String.Format(Resources.UpdateOfWrongType, typeof(ForeignFirmwareVariable).Name));

            // Save new item into allItems. This will overwrite any existing item with the same name.
            if (allItems.ContainsKey(ffvVal.Name))
                allItems.Remove(ffvVal.Name);
            // Keys are variable names, so the last update for a name replaces earlier ones in both
            // the full set and the changed set.
            allItems.Add(ffvVal.Name, ffvVal);
            // Save new item into updatedItems. This will overwrite any existing item with the same name.
            if (updatedItems.ContainsKey(ffvVal.Name))
                updatedItems.Remove(ffvVal.Name);
            updatedItems.Add(ffvVal.Name, ffvVal);
        }

        /// <inheritdoc />
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            // Every tracked item is formatted, not only the changed ones. So each synchronization
            // writes the full set, whatever the synchronizationType.
            ReadOnlyCollection<ForeignFirmwareVariable> items = AllItems;
            Dictionary<MemorySpace, List<MemoryBlock>> mbd = new Dictionary<MemorySpace, List<MemoryBlock>>();

            foreach (ForeignFirmwareVariable item in items)
            {
                if (!Blackboard.Firmware.Variables.ContainsKey(item.Name))
                    throw new SynchronizationException("The Firmware Variable '" + item.Name + "' did not exist in the firmware '" + Blackboard.Firmware.Name + "'.");

                VariableSymbol symbol = Blackboard.Firmware.Variables[item.Name];
                // This writes the item's value into the shared firmware symbol, changing firmware
                // state as a side effect of formatting.
                symbol.Value = item.Value;

                if (!mbd.ContainsKey(symbol.MemorySpace))
                    mbd.Add(symbol.MemorySpace, new List<MemoryBlock>());

                mbd[symbol.MemorySpace].Add(symbol.ToMemoryBlock());
            }

            // Blocks are merged within each memory space only. Blocks from different spaces are
            // never joined, even if their addresses touch.
            Optimize(mbd);

            List<MemoryBlock> mb = new List<MemoryBlock>();
            // The output is grouped by memory space, in the dictionary's enumeration order, and
            // sorted by address within each space.
            foreach (var key in mbd.Keys)
            {
                mb.AddRange(mbd[key]);
            }

            return mb;
        }

        /// <inheritdoc />
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {
            if (block == null)
                throw new ArgumentNullException("block");

            List<MemoryBlock> mbl = new List<MemoryBlock>();
            mbl.Add(block);
            UnpackFromMemoryBlocks(mbl);
        }

        /// <inheritdoc />
        public override void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null)
                throw new ArgumentNullException("blocks");

            List<MemoryBlock> mbl = blocks.ToList();

            // An empty sequence throws, so the caller must supply at least one block.
            if (!mbl.Any())
                throw new ArgumentException("count of blocks should be != 0", "blocks");

            List<ForeignFirmwareVariable> ffv = new List<ForeignFirmwareVariable>();

            foreach (ForeignFirmwareVariable item in AllItems)
            {
                if (!Blackboard.Firmware.Variables.ContainsKey(item.Name))
                    throw new SynchronizationException("The Firmware Variable '" + item.Name + "' did not exist in the firmware '" + Blackboard.Firmware.Name + "'.");

                VariableSymbol symbol = Blackboard.Firmware.Variables[item.Name];


                // With SearchXramYram set, every block is offered to every symbol whatever its
                // memory space. Otherwise only blocks in the symbol's own space are offered. The
                // property must exist and hold a bool, or this throws.
                List<MemoryBlock> suitableBlocks
                    = (bool)Blackboard.Properties["SearchXramYram"].Value
                    ? mbl
                    : mbl.Where(b => b.MemorySpace == symbol.MemorySpace).ToList();

                // Blocks are grouped by memory-space name before matching. A variable is reported
                // only when its symbol could be filled from them, and the rest keep their previous
                // values.
                if (symbol.SetFromMemoryBlocks(suitableBlocks.GroupBy(b => b.MemorySpace.Name)
                                                             .ToDictionary(g => g.Key, g => g.ToList())))
                    ffv.Add(new ForeignFirmwareVariable(item.Name, symbol.Value));
            }

            // Decoding is skipped when no variable was found in the blocks.
            if (ffv.Count != 0)
                DisassembleAndDecode(new ReadOnlyCollection<ForeignFirmwareVariable>(ffv));
        }

        /// <summary>
        /// Optimizes the given collection of memory blocks.
        /// </summary>
        /// <param name="data">The collection of memory blocks contained in a dictionary based on their <see cref="MemorySpace"/>s.</param>
        private static void Optimize(Dictionary<MemorySpace, List<MemoryBlock>> data)
        {
            // The keys are copied to a list first, because assigning data[key] while enumerating
            // the live key collection would invalidate the enumerator.
            foreach (var key in data.Keys.ToList())
            {
                if (data.ContainsKey(key))
                {
                    data[key].Sort((mb1, mb2) => mb1.Address.CompareTo(mb2.Address));
                    // Each list is sorted by address first, because the merge only joins a block
                    // with the one directly after it in the list. Every list has at least one
                    // element, because FormatAsMemoryBlocks creates each list together with its
                    // first block.
                    data[key] = MergeItems(data[key][0], data[key].GetRange(1, data[key].Count - 1)); // Successively remove (merge) the head of a list.
                }
            }
        }

        /// <summary>
        /// Merges the first element with following elements as long as they are adjacent.
        /// </summary>
        /// <param name="mb">The first element.</param>
        /// <param name="tail">The remaining elements.</param>
        /// <returns></returns>
        private static List<MemoryBlock> MergeItems(MemoryBlock mb, List<MemoryBlock> tail)
        {
            if (tail == null || tail.Count == 0)
                return new List<MemoryBlock> { mb }; // No more elements to merge. Just return the head.

            MemoryBlock head = tail[0];                     // Next item to merge.
            List<MemoryBlock> tailOfTail = tail.GetRange(1, tail.Count - 1); // Remaining elements after next item is merged.
            List<MemoryBlock> mbs = new List<MemoryBlock>();

            // Blocks merge only when the next one starts exactly where the current one ends. For
            // example, address 0x10 with 4 bytes merges with a block at 0x14. Overlapping or
            // gapped blocks stay separate.
            if (head.Address == mb.Address + mb.Data.Length)
            {
                MemoryBlock newMb = mb.MergeWith(head);    // Merge the adjacent block into the current one.
                // The recursion depth grows by one per block, so a very long list can overflow the
                // stack.
                mbs.AddRange(MergeItems(newMb, tailOfTail));
            }
            else
            {
                mbs.Add(mb);                                            // Don't merge. Just insert the head in a list.
                mbs.AddRange(MergeItems(head, tailOfTail));
            }

            return mbs;
        }

        /// <summary>
        /// Picks the firmware variable's value from the memory block by running the symbol's set from memory block method.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="mb">The memory block.</param>
        /// <returns></returns>
        private static bool PickValueFromBlock(VariableSymbol symbol, MemoryBlock mb)
        {
            if (symbol.MemorySpace != mb.MemorySpace)
                return false;

            // The upper bound uses ">", so a symbol starting at exactly Address + Length, one past
            // the block's end, still passes this check.
            if (symbol.Address < mb.Address || symbol.Address > mb.Address + mb.Data.Length)
                return false;

            symbol.SetFromMemoryBlock(mb);
            return true;
        }
    }
}
