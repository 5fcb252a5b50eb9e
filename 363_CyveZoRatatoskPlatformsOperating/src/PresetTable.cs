/*
 * Holds a fixed-size NVRAM table with one 32-bit entry per preset address. Each address is stored
 * offset by MagicValue and with its 16-bit halves swapped, while zero marks an unused entry and is
 * stored unchanged. The indexer setter and SetAddressOfPreset encode, and Table and the indexer
 * getter decode the same way. The default layout starts at 0x8000 with 0x42 bytes.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    public class PresetTable : FixedSizeLayoutItem
    {
        const int offset = 4; // All values are stored at offset of 4 bytes (=1 DSP words) plus any prepended value

        const int NumberOfFastloadPresets = 3;

        private int MagicValue
        {
            get
            {
                // Since offset is 4, this equals Preset.SizeOfHeader; if that were 10, address 100
                // would be stored as 110.
                return Preset.SizeOfHeader + offset - 4;
            }
        }

        public int[] Table
        {
            get
            {
                int[] table = new int[NumberOfEntries];
                for(int idx = 0; idx < NumberOfEntries; idx++)
                {
                    int val = GetInt32(idx * 4);

                    // Zero bypasses the swap and offset so unused entries decode back to 0.
                    if (val != 0)
                        val = ExConversions.SwapUpperAndLower16Bits(val) - MagicValue;

                    table[idx] = val;
                }
                return table;
            }
        }

        public int this[int x]
        {
            get
            {
                // Only the getter checks the index range 0 to NumberOfEntries - 1.
                if (x < 0 || x >= NumberOfEntries)
                    throw new ArgumentOutOfRangeException("x");

                int val = ExConversions.SwapUpperAndLower16Bits(GetInt32(x*4));
                if (val != 0)
                    return val - MagicValue;
                return 0;
            }
            set
            {
                int val = value;
                if (val != 0)
                    val += MagicValue;
                SetData(x * 4, ExConversions.SwapUpperAndLower16Bits(val));
            }
        }

        public void CopyTo(int[] copy)
        {
            Table.CopyTo(copy, 0);
        }

        public bool GetInUse(int x)
        {
            return this[x] != 0;
        }

        public int MaximumNumberOfPresets
        {
            get
            {
                // The last three entries are kept for fast-load presets; the default 16 entries
                // leave 13.
                return NumberOfEntries - NumberOfFastloadPresets;
            }
        }

        public int NumberOfEntries
        {
            get
            {
                // The size is divided by 4 and truncated, so 0x42 bytes give 16 entries and the
                // last 2 bytes are unused.
                return Size >> 2;
            }
        }

        private PresetTable(System.Data.DataRow row) : base(row)
        {
        }

        public PresetTable() : this(0x8000, 0x42)
        {
        }

        public PresetTable(int startAddress, int size) : base("PresetTable", startAddress, (short)size)
        {
        }

        public void SetAddressOfPreset(int idx, int value)
        {
            int val = value;
            if (val != 0)
                val += MagicValue;
            SetData(idx * 4, ExConversions.SwapUpperAndLower16Bits(val));
        }


        public bool HasChangedFrom(int[] committedPresetTable)
        {
            // Compares decoded addresses entry by entry; committedPresetTable needs at least
            // NumberOfEntries elements.
            return Enumerable.Range(0, NumberOfEntries).Any(i => Table[i] != committedPresetTable[i]);
        }
    }
}
