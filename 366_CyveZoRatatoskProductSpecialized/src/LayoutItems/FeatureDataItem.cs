namespace CyveZo.Ratatosk.Product.Specialized.LayoutItems
{
	using System.Collections.Generic;
	using CyveZo.Ratatosk.NvramLayout;

	/// <summary>
	/// Holds the formatted feature packets one after the other; a <see cref="FeatureTableItem"/> points at each packet.
	/// </summary>
	public class FeatureDataItem : VariableSizeLayoutItem
	{
		public FeatureDataItem()
			: base("FeatureDataItem", 0, 4)
		{
		}

		/// <summary>
		/// Appends the data after the packets already held; the item grows to take it.
		/// </summary>
		/// <param name="data">The packet data.</param>
		public void AppendData(IEnumerable<byte> data)
		{
			SetRange(RawContent.Count, data);
		}
	}
}
