namespace CyveZo.Ratatosk.Product.Specialized.LayoutItems
{
	using System;
	using CyveZo.Ratatosk.NvramLayout;

	/// <summary>
	/// Table indexed by command id; each four-byte entry holds the address of that command's packet in the
	/// <see cref="FeatureDataItem"/>, stored with its 16-bit halves swapped as in the environment table.
	/// </summary>
	public class FeatureTableItem : VariableSizeLayoutItem
	{
		public FeatureTableItem()
			: base("FeatureTableItem", 0, 4)
		{
		}

		/// <summary>
		/// Gets or sets the packet address of the entry at the given index.
		/// </summary>
		public int this[int index]
		{
			get { return GetInt32(index * sizeof(Int32)).SwapUpperAndLower16Bits(); }
			set { SetData(index * sizeof(Int32), value.SwapUpperAndLower16Bits()); }
		}

		/// <summary>
		/// Adds an entry after the last one.
		/// </summary>
		/// <param name="address">The packet address the entry points at.</param>
		public void AppendTableEntry(int address)
		{
			this[RawContent.Count / sizeof(Int32)] = address;
		}
	}
}
