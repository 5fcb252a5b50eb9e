using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
	/// <summary>
	/// Presettable of the os. The number of entries depends on hardware.
	/// The first three entries are used for fast load and can never be set as
	/// either current or default preset.
	/// 
	/// Format: (LSB first)
	/// Header 1: uint,     4 bytes     Size of preset-table
	/// Header 2: ushort,   2 bytes     Checksum of preset-table
	/// </summary>
	public class PresetTable : FixedSizeLayoutItem
	{
		private const int Offset = 4;
		private const int NumberOfFastloadPresets = 3; // Found in config

		/// <summary>
		/// Non-zero entries are stored with this amount added; zero always means an unused entry
		/// and is never shifted.
		/// </summary>
		private int MagicValue
		{
			get
			{
				return Preset.SizeOfHeader + Offset - 4; // Offset into PDS, minus current-preset
			}
		}

		public int[] Table
		{
			get
			{
				int[] result = new int[this.NumberOfEntries];
				for (int i = 0; i < this.NumberOfEntries; i++)
				{
					// Each entry is a 4-byte word, so entry i starts at byte i*4.
					var rawValue = this.GetInt32(i << 2);
					if (rawValue != 0)
					{
						// Stored with the 16-bit halves swapped; swapping back and subtracting
						// MagicValue gives the address as callers see it.
						rawValue = rawValue.SwapUpperAndLower16Bits() - this.MagicValue;
					}

					result[i] = rawValue;
				}

				return result;
			}
		}

		/// <summary>
		/// The roundtrip through load/save will change MagicValue, but this
		/// presettable (hint: is_defaultset) should not be changed then, since
		/// it is still pointed at the same address.
		/// </summary>
		public int this[int x]
		{
			get
			{
				// Only the getter checks the index; the setter writes at x*4 unchecked.
				if (x < 0 || x >= this.NumberOfEntries)
				{
					throw new ArgumentOutOfRangeException("x");
				}
				var rawValue = this.GetInt32(x << 2).SwapUpperAndLower16Bits();
				if (rawValue != 0)
				{
					return (rawValue - this.MagicValue);
				}
				else
				{
					return 0;
				}
			}

			set
			{

				var newValue = value;
				if (newValue != 0)
				{
					newValue = newValue + this.MagicValue;
				}
				this.SetData(x << 2, newValue.SwapUpperAndLower16Bits());
			}
		}

		public void CopyTo(int[] copy)
		{
			this.Table.CopyTo(copy, 0);
		}

		public bool GetInUse(int x)
		{
			return this[x] != 0;
		}

		/// <summary>
		/// 3 first presets are used for fastload.
		/// </summary>
		public int MaximumNumberOfPresets
		{
			get
			{
				// With the default 66-byte table this gives 16 entries and 13 usable presets.
				return this.NumberOfEntries - NumberOfFastloadPresets;
			}
		}

        public int NumberOfEntries
        {
            // Size in bytes divided by 4; leftover bytes, such as 2 of the default 66, belong to
            // no entry.
            get { return this.Size >> 2; }
        }

		public PresetTable()
			: this(0x00008000, 66) // Dooku Hardcoded values.
		{
		}

		public PresetTable(int startAddress, int size) : base("PresetTable", startAddress, (Int16)size)
		{
		}

		public void SetAddressOfPreset(int idx, int value)
		{
			var fixedValue = value != 0 ? value + this.MagicValue : 0;
			this.SetData(idx << 2, fixedValue.SwapUpperAndLower16Bits());
		}

        public bool HasChangedFrom(int[] committedPresetTable)
        {
            // The array must hold at least NumberOfEntries values. Table is rebuilt for every
            // index compared.
            return Enumerable.Range(0, this.NumberOfEntries).Any(i => this.Table[i] != committedPresetTable[i]);
        }
    }
}
