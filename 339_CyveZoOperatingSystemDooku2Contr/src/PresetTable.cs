/*
 * Exposes a fixed-size layout item as a table of preset addresses, one 32-bit slot every four
 * bytes. Nonzero values are offset by MagicValue and passed through
 * ExConversions.SwapUpperAndLower16Bits, while zero stays zero to mark an unused slot. The Table
 * property, the indexer and SetAddressOfPreset apply this encoding, and GetInUse and
 * HasChangedFrom build on it.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls {

    public class PresetTable : FixedSizeLayoutItem {
        private const int Offset = 4;
        private const int NumberOfFastloadPresets = 3;

        private int MagicValue {
            get {
                // The added Offset and the subtracted 4 cancel, so the result equals
                // Preset.SizeOfHeader.
                return Preset.SizeOfHeader + Offset - 4;
            }
        }

        public int[] Table {
            get {
                // A new decoded array is built on each get, so changing it does not change the
                // stored data.
                var table = new int[NumberOfEntries];
                for (var i = 0; i < NumberOfEntries; i++) {
                    var t = GetInt32((i << 2));
                    if (t != 0) {
                        t = ExConversions.SwapUpperAndLower16Bits(t) - MagicValue;
                    }
                    table[i] = t;
                }
                return table;
            }
        }

        public int this[int x] {
            get {
                if (x < 0 || x >= NumberOfEntries) {
                    throw new ArgumentOutOfRangeException("x");
                }
                var y = ExConversions.SwapUpperAndLower16Bits(GetInt32(x << 2));
                if (y != 0) {
                    return y - MagicValue;
                }
                return 0;
            }
            set {
                var conversionValue = value;
                // Zero is written unshifted so that an unused slot reads back as 0. For example,
                // with header size h, address 0x100 is stored as the converted value of 0x100 + h.
                if (conversionValue != 0) {
                    conversionValue += MagicValue;
                }

                SetData(x << 2, ExConversions.SwapUpperAndLower16Bits(conversionValue));
            }
        }

        /// <summary>
        /// copy must have room for NumberOfEntries values starting at index 0.
        /// </summary>
        public void CopyTo(int[] copy) {
            Table.CopyTo(copy, 0);
        }

        public bool GetInUse(int x) {
            return this[x] != 0;
        }


        // The number of presets that can be loaded into DSP memory
        public int MaximumNumberOfPresets
        {
            // Three slots are held back for fast-load presets; the default table has 16 entries,
            // leaving 13.
            get { return (NumberOfEntries - NumberOfFastloadPresets); }
        }
        // The number of available slots in the table
        public int NumberOfEntries {
            get {
                // Slots are four bytes, and any remainder is dropped, so the default size of 66
                // gives 16 entries.
                return Size >> 2;
            }
        }

        /// <summary>
        /// The default table is at address 0x8000 and spans 66 bytes.
        /// </summary>
        public PresetTable()
            : this(0x8000, 66) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PresetTable"/> class.
        /// </summary>
        /// <param name="startAddress">The start address.</param>
        /// <param name="size">The size.</param>
        public PresetTable(int startAddress, int size)
            : base("PresetTable", startAddress, (short)size) {
        }

        /// <summary>
        /// Sets the address of preset.
        /// </summary>
        /// <param name="idx">The idx.</param>
        /// <param name="value">The value.</param>
        public void SetAddressOfPreset(int idx, int value) {
            // Uses the same encoding as the indexer setter, with idx as the slot number.
            var newValue = value != 0 ? value + MagicValue : 0;
            SetData(idx << 2, ExConversions.SwapUpperAndLower16Bits(newValue));
        }

        public bool HasChangedFrom(int[] committedPresetTable) {
            // committedPresetTable must hold at least NumberOfEntries values; the result is true
            // as soon as any decoded slot differs.
            return Enumerable.Range(0, this.NumberOfEntries).Any(i => this.Table[i] != committedPresetTable[i]);
        }
    }


}
