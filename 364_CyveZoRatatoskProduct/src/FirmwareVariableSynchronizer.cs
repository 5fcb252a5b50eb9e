/*
 * Keeps firmware variable values keyed by name and moves them to and from device memory. Update
 * upserts a value into both the full set and the updated set. The Format methods pick a set by
 * synchronization type and resolve each name to a symbol of the blackboard's firmware. They turn
 * the values into memory blocks grouped by memory space, optionally split out of Xyram, and merge
 * blocks where addresses touch. Synchronize writes these blocks to a channel before the base
 * synchronization runs. The Unpack methods go the other way: they read values for the known
 * variables out of the given blocks and pass them to DisassembleAndDecode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// UnpackFromMemoryBlocks reads this property: when it is true, a symbol is matched against
    /// blocks of every memory space instead of only its own.
    /// </summary>
    [Property("SearchXramYram", typeof(bool), DefaultValue = false, FromConfiguration = true,
        Description = "whether to search both Xram and Yram to initialize a symbol.")]
    [HasManualStateMaintenance]
    public class FirmwareVariableSynchronizer : BlackboardSynchronizer<FirmwareVariable, ReadOnlyCollection<FirmwareVariable>>
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.HearingInstrument.Synchronize");

        /// <summary>
        /// False unless ShouldSplitXy sets it; Optimize reads it to decide whether Xyram blocks are
        /// split.
        /// </summary>
        private bool splitXY;

        public FirmwareVariableSynchronizer()
        {
            this.AllowsNull = false;
            OnlyForPreset = false;
        }

        [Hidden]
        public void ShouldSplitXy(bool doSplit)
        {
            this.splitXY = doSplit;
        }

        [Hidden]
        public override ReadOnlyCollection<FirmwareVariable> CreateAssembledItems()
        {
            return new ReadOnlyCollection<FirmwareVariable>(this.AllItems);
        }

        public override void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            // Without direct memory access, nothing is written and base.Synchronize is not called
            // either.
            if (!channel.IsDirectMemoryAccessGranted)
            {
                Logger.Trace(string.Format("I Synchronization is not supported on side {0} when the direct memory access is not granted!", channel.Side));
                return;
            }

            // Blocks are written in the order FormatAsMemoryBlocks returns them: by memory space
            // name, then by address.
            foreach (var block in this.FormatAsMemoryBlocks(synchronizationType))
            {
                block.Write(channel);
            }

            base.Synchronize(channel, synchronizationType);
        }

        [Hidden]
        public override void Update(object value, bool notForPreset)
        {
            // A null value is ignored rather than rejected.
            if (value == null) return;

            var state = value as FirmwareVariable;
            if (state == null)
            {
                throw new ArgumentException(string.Format(Resources.UpdateOfWrongType, typeof (FirmwareVariable).Name));
            }

            // The flag is stored on the caller's instance, which is also the object kept in both
            // sets.
            state.NotForPreset = notForPreset;

            // Removing before adding upserts by name, so a later Update for the same name replaces
            // the earlier value in both sets.
            if (this.allItems.ContainsKey(state.Name))
            {
                this.allItems.Remove(state.Name);
            }
            this.allItems.Add(state.Name, state);

            if (this.updatedItems.ContainsKey(state.Name))
            {
                this.updatedItems.Remove(state.Name);
            }
            this.updatedItems.Add(state.Name, state);
        }

        /// <summary>
        /// Changes the dictionary in place. Each list ends up sorted by address, with contiguous
        /// blocks merged.
        /// </summary>
        private void Optimize(Dictionary<MemorySpace, List<MemoryBlock>> data)
        {
            if (this.splitXY)
            {
                // Split the Xyram memory space in two memory spaces
                foreach (var key in data.Keys.Where(ms => ms.Name.StartsWith("Xyram")).ToList())
                {
                    // Each split block joins the list of its own MemorySpace, and the Xyram key is
                    // removed afterwards.
                    foreach (var yramblock in data[key].SelectMany(m => m.Split()))
                    {
                        if (!data.ContainsKey(yramblock.MemorySpace))
                        {
                            data.Add(yramblock.MemorySpace, new List<MemoryBlock>());
                        }
                        data[yramblock.MemorySpace].Add(yramblock);
                    }
                    data.Remove(key);
                }
            }
            
            // The keys are copied so that each list can be replaced while looping.
            var memorySpaces = data.Keys.ToList();

            foreach (var ms in memorySpaces)
            {
                // Sort it and merge adjacent blocks:
                data[ms].Sort((mb1, mb2) => mb1.Address.CompareTo(mb2.Address));
                // Lists are only created when a block is added to them, so element 0 always
                // exists.
                data[ms] = MergeItems(data[ms][0], data[ms].GetRange(1, data[ms].Count-1));
            }
        }

        /// <summary>
        /// Recursively merges runs of contiguous blocks from a list already sorted by address.
        /// Example: blocks at 0 (4 elements), 4 (2 elements) and 10 (1 element) give one block
        /// starting at 0 made from the first two, plus the block at 10. The recursion depth grows
        /// with the list length.
        /// </summary>
        private static List<MemoryBlock> MergeItems(MemoryBlock mb, List<MemoryBlock> tail)
        {
            if (tail == null || tail.Count == 0)
            {
                return new List<MemoryBlock>(new[] { mb });
            }

            var ext = tail[0];
            var tailTail = tail.GetRange(1, tail.Count - 1);
            var ret = new List<MemoryBlock>();

            // Blocks merge only when the next one starts exactly where this one ends; a gap or an
            // overlap keeps them separate.
            if (ext.Address == mb.Address + mb.Data.Length)
            {
                //add ext to mb
                var mbext = mb.MergeWith(ext);
                ret.AddRange(MergeItems(mbext, tailTail));
            }
            else
            {
                ret.Add(mb);
                ret.AddRange(MergeItems(ext, tailTail));
            }

            return ret;
        }

        [Hidden]
        public override IEnumerable<MemoryBlock> FormatAsMemoryBlocks(SynchronizationType synchronizationType)
        {
            // Incremental uses only the updated items; every other type uses all items.
            var items = synchronizationType == SynchronizationType.Incremental ? this.UpdatedItems : this.AllItems;

            if (!items.Any()) return Array.Empty<MemoryBlock>();

            // Only ForPreset drops not-for-preset variables; every other type keeps them.
            var filteredItems = items.Where(fv => synchronizationType != SynchronizationType.ForPreset || !fv.NotForPreset);

            return FormatFirmwareVariablesAsMemoryBlocks(filteredItems);
        }

        [Hidden]
        public IEnumerable<MemoryBlock> FormatNotForPreset(SynchronizationType synchronizationType)
        {
            var items = synchronizationType == SynchronizationType.Incremental ? this.UpdatedItems : this.AllItems;

            if (!items.Any()) return Array.Empty<MemoryBlock>();

            // Only flagged variables are kept here, whatever the type, although the type still
            // chooses between the updated set and the full set.
            var filteredItems = items.Where(fv => fv.NotForPreset);

            return FormatFirmwareVariablesAsMemoryBlocks(filteredItems);
        }

        private IEnumerable<MemoryBlock> FormatFirmwareVariablesAsMemoryBlocks(IEnumerable<FirmwareVariable> vars)
        {
            var data = new Dictionary<MemorySpace, List<MemoryBlock>>();

            foreach (var state in vars)
            {
                // A single unknown name aborts the whole formatting.
                if (!this.Blackboard.Firmware.Variables.ContainsKey(state.Name))
                {
                    throw new SynchronizationException("The Firmware Variable '" + state.Name + "' did not exist in the firmware '" + this.Blackboard.Firmware.Name + "'.");
                }
                var symbol = this.Blackboard.Firmware.Variables[state.Name];
                // The value is assigned to the symbol before ToMemoryBlock, so the block carries
                // the value being sent.
                symbol.Value = state.Value;

                if (!data.ContainsKey(symbol.MemorySpace))
                {
                    data.Add(symbol.MemorySpace, new List<MemoryBlock>());
                }
                data[symbol.MemorySpace].Add(symbol.ToMemoryBlock());
            }

            Optimize(data);

            var ret = new List<MemoryBlock>();
            // The output is ordered by memory space name, then by block address.
            foreach (var key in data.Keys.OrderBy(ms => ms.Name))
            {
                ret.AddRange(data[key].OrderBy(block => block.Address));
            }

            return ret;
        }

        [Hidden]
        public override void UnpackFromMemoryBlock(MemoryBlock block)
        {
            if (block == null) throw new ArgumentNullException("block");

            // Only variables already held in AllItems are looked for in the block.
            var ret = new List<FirmwareVariable>();
            foreach (var fv in this.AllItems)
            {
                if (!this.Blackboard.Firmware.Variables.ContainsKey(fv.Name))
                {
                    throw new SynchronizationException("The Firmware Variable '" + fv.Name + "' did not exist in the firmware '" + this.Blackboard.Firmware.Name + "'.");
                }
                var symbol = this.Blackboard.Firmware.Variables[fv.Name];
                
                if (PickValueFromBlock(symbol, block))
                {
                    ret.Add(new FirmwareVariable(fv.Name, symbol.Value));
                }
            }

            // When no variable falls inside the block, nothing is decoded.
            if (ret.Count == 0) return;

            this.DisassembleAndDecode(new ReadOnlyCollection<FirmwareVariable>(ret));
        }

        [Hidden]
        public override void UnpackFromMemoryBlocks(IEnumerable<MemoryBlock> blocks)
        {
            if (blocks == null) throw new ArgumentNullException("blocks");

            var allBlocks = blocks.ToList();
            if (!allBlocks.Any())
            {
                // An empty sequence is rejected just like a null one.
                throw new ArgumentException("count of blocks should be != 0", "blocks");
            }

            var ret = new List<FirmwareVariable>();
            foreach (var fv in this.AllItems)
            {
                if (!this.Blackboard.Firmware.Variables.ContainsKey(fv.Name))
                {
                    throw new SynchronizationException("The Firmware Variable '" + fv.Name + "' did not exist in the firmware '" + this.Blackboard.Firmware.Name + "'.");
                }
                var symbol = this.Blackboard.Firmware.Variables[fv.Name];

                var blocksWithSameMemorySpace = (bool)this.Blackboard.Properties["SearchXramYram"].Value
                    ? allBlocks
                    : allBlocks.Where(b => b.MemorySpace == symbol.MemorySpace);

                // The candidate blocks are grouped into lists keyed by memory space name for the
                // symbol to read from.
                if (symbol.SetFromMemoryBlocks(blocksWithSameMemorySpace.GroupBy(b => b.MemorySpace.Name).ToDictionary(g => g.Key, g => g.ToList())))
                {
                    ret.Add(new FirmwareVariable(fv.Name, symbol.Value));
                }
            }

            if (ret.Count == 0) return;

            this.DisassembleAndDecode(new ReadOnlyCollection<FirmwareVariable>(ret));
        }

        private static bool PickValueFromBlock(VariableSymbol symbol, MemoryBlock mb)
        {
            if (symbol.MemorySpace != mb.MemorySpace)
            {
                return false;
            }

            // Only the start address is tested. Example: a block at 100 with 8 data elements
            // covers 100 to 107, so a symbol at 107 is accepted and one at 108 is rejected.
            if (symbol.Address < mb.Address || symbol.Address >= mb.Address + mb.Data.Length)
            {
                return false;
            }

            symbol.SetFromMemoryBlock(mb);
            return true;
        }
    }
}
