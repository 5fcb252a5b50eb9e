/*
 * Converts hardware-configuration values between name-to-value dictionaries and loader-formatted
 * byte images, using the firmware's variable symbols. A name is turned into a symbol by adding the
 * aspect's prefix, "HWINIT_CFG_" or "HYBRID_TEST_", and looking it up in the firmware's Variables.
 * Formatting writes each value into its variable and turns it into a memory block. Blocks are
 * grouped per memory space, sorted and merged where adjacent, then handed to the loader formatter.
 * Parsing runs the formatter the other way and reads each symbol's words out of a chunk that
 * contains its address. The formatter is instance state, so every method that uses it clears its
 * chunks first.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Linq;
using CyveZo.Ratatosk.FirmwareHelpers;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents the format/parsing of hardware configuration in a firmware.
    /// </summary>
    internal class InternalHardwareConfiguration
    {
        #region Instance level private fields

        /// <summary>
        /// Created from the firmware's processor type in the constructor; left null when no
        /// firmware is supplied.
        /// </summary>
        private readonly LoaderFormat loaderFormatter;

        private readonly HardwareConfigurationAspect aspect;
        private readonly Firmware firmware;

        #endregion

        #region Static method

        /// <summary>
        /// Optimize blocks with arrays of HW-configuration. (Sorts, and merges adjacent blocks)
        /// </summary>
        /// <param name="data">data</param>
        private static void Optimize(Dictionary<MemorySpace, List<MemoryBlock>> data)
        {
            // The keys are copied to a list so that each memory space's list can be replaced while
            // the loop runs.
            foreach (var memSpace in data.Keys.ToList())
            {
                data[memSpace].Sort((mb1, mb2) => mb1.Address.CompareTo(mb2.Address));
                // Index 0 assumes every list is non-empty, which holds for the lists built in
                // Format and by GroupBy. Example: blocks at 0x20 (2 words), 0x10 (4 words) and
                // 0x14 (2 words) sort to 0x10, 0x14, 0x20. They then merge to 0x10 (6 words) and
                // 0x20 (2 words).
                data[memSpace] = InternalHardwareConfiguration.MergeItems(data[memSpace][0], data[memSpace].GetRange(1, data[memSpace].Count - 1));
            }
        }

        /// <summary>
        /// Recursive merge over an address-sorted list: mb is the block being grown, and tail holds
        /// the blocks not yet visited. Recursion depth grows with the number of blocks.
        /// </summary>
        private static List<MemoryBlock> MergeItems(MemoryBlock mb, List<MemoryBlock> tail)
        {
            if (tail == null || tail.Count == 0)
            {
                return new List<MemoryBlock>(new[] { mb });
            }

            var mb1 = tail[0];
            var rest = tail.GetRange(1, tail.Count - 1);
            var res = new List<MemoryBlock>();
            // Only blocks that start exactly where the previous one ends are merged; gaps or
            // overlaps leave them as separate blocks.
            if (mb1.Address == mb.Address + mb.Data.Length)
            {
                var merged = mb.MergeWith(mb1);
                res.AddRange(InternalHardwareConfiguration.MergeItems(merged, rest));
            }
            else
            {
                res.Add(mb);
                res.AddRange(InternalHardwareConfiguration.MergeItems(mb1, rest));
            }

            return res;
        }


        #endregion

        #region Instance level public methods

        /// <summary>
        /// Each key is a name without its prefix. A key with no matching variable is handed to the
        /// variable lookup unchanged.
        /// </summary>
        public byte[] Format<T>(Dictionary<string, T> hw)
        {
            // Clear chunks of loaderFormatter.
            this.loaderFormatter.ClearChunks();
            var allMemBlocks = new Dictionary<MemorySpace, List<MemoryBlock>>();

            foreach (var member in hw.Keys)
            {
                // Any aspect other than Configuration gets the calibration prefix here, whereas
                // GetPrefix throws for unknown aspects.
                string prefix = this.aspect == HardwareConfigurationAspect.Configuration ? "HWINIT_CFG_" : "HYBRID_TEST_";
                var variable = this.firmware.Variables[prefix + member];

                // Set the value
                variable.Value = hw[member];

                var mb = variable.ToMemoryBlock();

                if (!allMemBlocks.ContainsKey(variable.MemorySpace))
                {
                    allMemBlocks.Add(variable.MemorySpace, new List<MemoryBlock>());
                }

                allMemBlocks[variable.MemorySpace].Add(mb);
            }
            //Optimize by sort and merge
            Optimize(allMemBlocks);

            var allMemories = new List<MemoryBlock>();
            foreach (MemorySpace key in allMemBlocks.Keys)
            {
                allMemories.AddRange(allMemBlocks[key]);
            }
            this.loaderFormatter.Format(allMemories);
            return this.loaderFormatter.Data;
        }

        /// <summary>
        /// Same flow as the dictionary overload, but it starts from finished blocks, which are
        /// grouped by memory space before sorting and merging.
        /// </summary>
        internal byte[] Format(IEnumerable<MemoryBlock> fullBlocks)
        {
            var dict = fullBlocks.GroupBy(b => b.MemorySpace).ToDictionary(gb => gb.Key, gb => gb.ToList());
            
            this.loaderFormatter.ClearChunks();

            Optimize(dict);

            var res = new List<MemoryBlock>();
            foreach (var key in dict.Keys)
            {
                res.AddRange(dict[key]);
            }
            this.loaderFormatter.Format(res);
            
            return this.loaderFormatter.Data;
        }

        /// <summary>
        /// Lazy iterator, so variable values are only written as the caller enumerates. A null
        /// dictionary yields nothing.
        /// </summary>
        public IEnumerable<MemoryBlock> FormatIntoMemoryBlocks<T>(Dictionary<string, T> hw)
        {
            if (hw == null)
            {
                yield break;
            }

            foreach (var member in hw.Keys)
            {
                string prefix = this.aspect == HardwareConfigurationAspect.Configuration ? "HWINIT_CFG_" : "HYBRID_TEST_";
                var variable = this.firmware.Variables[prefix + member];

                // Set the value
                variable.Value = hw[member];
                yield return variable.ToMemoryBlock(firmware.ProcessorType);
            }
        }

        /// <summary>
        /// The template from Create fixes which keys are filled, all of them short-typed symbols.
        /// </summary>
        public HardwareConfiguration Parse(byte[] data)
        {
            this.loaderFormatter.ClearChunks();
            this.loaderFormatter.Parse(data);
            var chunks = this.loaderFormatter.ChunksAsMemoryBlocks;
            var hw = this.Create();

            // The keys are copied because hw is written inside the loop.
            var keysToCheck = hw.Keys.ToList();
            foreach (var hwElement in keysToCheck)
            {
                var prefix = this.GetPrefix();
                var sym = this.firmware.Variables[prefix + hwElement];

                var alternatives = chunks.Select(block => InternalHardwareConfiguration.PickValueFromBlock(sym, block)).Where(val => val != null);
                // The first chunk that yields a value wins. A key that no chunk covers keeps its
                // template value.
                foreach (var alt in alternatives)
                {
                        hw[hwElement] = (short)alt;
                        break;
                }
            }

            return hw;
        }

        /// <summary>
        /// A symbol matches when its memory space equals the block's and its start address lies
        /// inside the block. Example: a symbol at 0x104 with 2 words against a block at 0x100 gives
        /// offset 4, so Data[4] and Data[5] are copied. Array-typed symbols return the whole array;
        /// others return the first element.
        /// </summary>
        private static object PickValueFromBlock(VariableSymbol symbol, MemoryBlock block)
        {
            // Both memory space and block start address must be correct. And the Item length must be shorter or equal wordcount.
            if (symbol.MemorySpace != block.MemorySpace)
            {
                return null;
            }

            if (symbol.Address < block.Address || symbol.Address >= block.Address + block.Data.Length)
            {
                return null;
            }
            var arr = symbol.MemorySpace.CreateArray(symbol.WordCount);
            var offset = symbol.Address - block.Address;
            for (var i = 0; i < symbol.WordCount; i++)
            {
                arr.SetValue(block.Data.GetValue(i + offset), i);
            }
            return symbol.Type is ArraySymbolType ? arr : arr.GetValue(0);
        }

        /// <summary>
        /// Returns null rather than an empty configuration when the firmware has no int-typed
        /// symbols under the prefix.
        /// </summary>
        public HardwareConfiguration32 Parse32(byte[] data)
        {
            this.loaderFormatter.ClearChunks();
            this.loaderFormatter.Parse(data);

            var chunks = this.loaderFormatter.ChunksAsMemoryBlocks;

            var hw = this.Create32();

            if (hw.Count == 0)
            {
                return null;
            }

            var keysToCheck = hw.Keys.ToList();
            foreach (var hwElement in keysToCheck)
            {
                var prefix = this.GetPrefix();
                var sym = this.firmware.Variables[prefix + hwElement];

                var alternatives = chunks.Select(block => InternalHardwareConfiguration.PickValueFromBlock(sym, block)).Where(val => val != null);
                foreach (var alt in alternatives)
                {
                        hw[hwElement] = (int)alt;
                        break;
                }
            }

            return hw;
        }

        /// <summary>
        /// Yields the raw parsed chunks, which Parse16, Parse32 and ParseInt16Array can then read
        /// without parsing again.
        /// </summary>
        internal IEnumerable<MemoryBlock> ParseIntoMemoryBlocks(byte[] data)
        {
            this.loaderFormatter.ClearChunks();
            this.loaderFormatter.Parse(data);
            return this.loaderFormatter.ChunksAsMemoryBlocks;
        }

        internal HardwareConfiguration Parse16(IEnumerable<MemoryBlock> blocks)
        {
            var dict = this.Parse<short>(blocks);
            return new HardwareConfiguration(dict);
        }

        internal HardwareConfiguration32 Parse32(IEnumerable<MemoryBlock> blocks)
        {
            var dict = this.Parse<int>(blocks);
            return new HardwareConfiguration32(dict);
        }

        internal HardwareConfigurationInt16Array ParseInt16Array(IEnumerable<MemoryBlock> blocks)
        {
            var dict = this.Parse<Int16[]>(blocks);
            return new HardwareConfigurationInt16Array(dict);
        }

        /// <summary>
        /// Stricter than the byte-array parsers: the whole symbol, from Address to Address +
        /// WordCount, must lie within one block. Items with no such block are left out of the
        /// result instead of keeping a default.
        /// </summary>
        private Dictionary<string, T> Parse<T>(IEnumerable<MemoryBlock> blocks)
        {
            var result = new Dictionary<string, T>();
            var hwCfgItems = CreateDictionary<T>();
            foreach (var hwItem in hwCfgItems.Keys)
            {
                var prefix = this.GetPrefix();
                var sym = this.firmware.Variables[prefix + hwItem];
                if (sym != null)
                {
                    var mb = blocks.FirstOrDefault(b => sym.MemorySpace == b.MemorySpace
                                                        && sym.Address >= b.Address
                                                        && sym.Address + sym.WordCount <= b.Address + b.Data.Length);
                    if (mb != null)
                    {
                        result[hwItem] = (T)InternalHardwareConfiguration.PickValueFromBlock(sym, mb);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Constructors 
        /// <summary>
        /// With a null firmware, no loader formatter is created.
        /// </summary>
        public InternalHardwareConfiguration(Firmware fw, HardwareConfigurationAspect aspect)
        {
            this.aspect = aspect;
            this.firmware = fw;
            if (fw != null)
            {
                this.loaderFormatter = LoaderFormat.CreateLoader(fw.ProcessorType);
            }
        }
        #endregion

        #region Private instance level methods

        private string GetPrefix()
        {
            switch (this.aspect)
            {
                case HardwareConfigurationAspect.Configuration:
                    return "HWINIT_CFG_";
                case HardwareConfigurationAspect.Calibration:
                    return "HYBRID_TEST_";
            }

            // Reached only for aspect values not listed in the switch.
            throw new NotSupportedException(string.Format("The aspect '{0}' is not supported.", this.aspect));
        }

        public HardwareConfiguration Create()
        {
           return new HardwareConfiguration(this.CreateDictionary<short>());
        }

        public HardwareConfiguration32 Create32()
        {
            return new HardwareConfiguration32(this.CreateDictionary<int>());
        }
        

        /// <summary>
        /// Collects the current values of prefixed symbols whose value is of type T, keyed by the
        /// name without its prefix. Calling it with short, int and Int16[] therefore splits the
        /// symbols by the runtime type of their values.
        /// </summary>
        private Dictionary<string, T> CreateDictionary<T>()
        {
            var outList = new Dictionary<string, T>();
            var prefix = this.GetPrefix();
            foreach (var sym in this.firmware.Variables)
            {
                var hwName = sym.Name;
                if (hwName.StartsWith(prefix))
                {
                    hwName = hwName.Substring(prefix.Length);
                    // Check that the symbol represents the correct type of memory space.
                    if (sym.MemorySpace.Name != "Xram" &&
                        sym.MemorySpace.Name != "Yram" && 
                        sym.MemorySpace.Name != "Xyram")
                    {
                        // This check runs before the type test, so a prefixed symbol in any other
                        // memory space makes every Create variant throw.
                        throw new ArgumentException("Only Xram or Yram or Xyram symbols are permitted as HWINIT_CFG or HYBRID_TEST");
                    }

                    // Add if type is T
                    if (sym.Value is T)
                    {
                        // Dictionary.Add throws if two symbols strip to the same name.
                        outList.Add(hwName, (T)sym.Value);
                    }
                }
            }
            return outList;
        }

        /// <summary>
        /// Template for array-valued symbols, filled with the firmware's current Int16[] values.
        /// </summary>
        public HardwareConfigurationInt16Array CreateInt16Array()
        {
            var dict = this.CreateDictionary<Int16[]>();
            return new HardwareConfigurationInt16Array(dict);
        }

        #endregion
    }
}
