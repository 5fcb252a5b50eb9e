namespace CyveZo.Ratatosk.Product.Specialized
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using NLog;
	using CyveZo.Ratatosk.NvramLayout;
	using CyveZo.Ratatosk.Product.Specialized.LayoutItems;


	/// <summary>
	/// FeatureDataItems contain <see cref="Feature"/> data. This class represents a collection of such feature data.
	/// </summary>
	/// <remarks>
	/// This class is very useful for generating a <see cref="FeatureDataItem"/> and <see cref="FeatureTableItem"/> pair.
	/// </remarks>
	public class FeatureDataCollection
	{
		/// <summary>
		/// Keyed by command id, then property name, then property value; the sorted outer key makes
		/// every walk over it run in ascending command id order.
		/// </summary>
		private SortedDictionary<short, Dictionary<string, Dictionary<string, List<MemoryBlock>>>> data = new SortedDictionary<short, Dictionary<string, Dictionary<string, List<MemoryBlock>>>>();

		private SortedDictionary<short, List<MemoryBlock>> Data
		{
			get
			{
				// Flattens to one block list per command id. The blocks of every property value
				// under a command id are appended to that id's list.
				var retVal = new SortedDictionary<short, List<MemoryBlock>>();

				foreach (var cmdId in this.data.Keys)
				{
					retVal.Add(cmdId, new List<MemoryBlock>());
					foreach (var propName in this.data[cmdId].Keys)
					{
						foreach (var propValue in this.data[cmdId][propName].Keys)
						{
							retVal[cmdId].AddRange(this.data[cmdId][propName][propValue]);
						}
					}
				}

				return retVal;
			}
		}

		/// <summary>
		/// Got all command ids.
		/// </summary>
		public IEnumerable<short> CmdIds
		{
			get
			{
				return this.data.Keys;
			}
		}

		/// <summary>
		/// Adds the specified feature to this instance.
		/// </summary>
		/// <param name="cmdId">The cmd id.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="propertyValue">The property value.</param>
		/// <param name="featureData">The feature data.</param>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="cmdId"/> was less that 0.</exception>
		/// <exception cref="System.ArgumentException">The parameter <paramref name="propertyName"/> had an empty value. 
		/// Or the parameter <paramref name="propertyValue"/> had an empty value. </exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="featureData"/> was null.</exception>
		public void Add(short cmdId, string propertyName, string propertyValue, IEnumerable<MemoryBlock> featureData)
		{
			// Negative ids are rejected because the packing code counts gaps from -1, so id 0 is
			// the first slot of the table.
			if (cmdId < 0)
			{
				throw new ArgumentOutOfRangeException("cmdId");
			}

			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentException("propertyName");
			}

			if (string.IsNullOrEmpty(propertyValue))
			{
				throw new ArgumentException("propertyValue");
			}

			if (featureData == null)
			{
				throw new ArgumentNullException("featureData");
			}

			if (!this.data.ContainsKey(cmdId))
			{
				this.data.Add(cmdId, new Dictionary<string, Dictionary<string, List<MemoryBlock>>>());
			}

			if (!this.data[cmdId].ContainsKey(propertyName))
			{
				this.data[cmdId].Add(propertyName, new Dictionary<string, List<MemoryBlock>>());
			}

			if (!this.data[cmdId][propertyName].ContainsKey(propertyValue))
			{
				this.data[cmdId][propertyName].Add(propertyValue, new List<MemoryBlock>());
			}

			// Adding the same id, name and value again replaces the earlier blocks instead of
			// appending to them.
			this.data[cmdId][propertyName][propertyValue] = new List<MemoryBlock>(featureData);
		}

		/// <summary>
		/// Transfers the content of another instance into this one.
		/// </summary>
		/// <param name="collection">The collection.</param>
		internal void Append(FeatureDataCollection collection)
		{
			if (collection == null)
			{
				return;
			}

			// Command ids already present here are kept, and the donor's entry for that id is
			// ignored. Entries that are taken over share the donor's inner dictionaries rather
			// than copies of them.
			foreach (var cmdId in collection.data.Keys.Where(cmdId => this.data != null && !this.data.ContainsKey(cmdId)))
			{
				this.data.Add(cmdId, collection.data[cmdId]);
			}
		}

		/// <summary>
		/// Using the <see cref="StorageLayout"/> to get <see cref="FeatureDataItem"/> and
		/// <see cref="FeatureTableItem"/> this method creates a containers for the feature data contained 
		/// within this instance. May merge existing data within those containers.
		/// </summary>
		/// <param name="layout">The layout.</param>
		/// <returns>Two filled layout items, a FeaturedTableItem and a FeatureDataItem</returns>
		/// <exception cref="ArgumentNullException"><paramref name="layout"/> was null.</exception>
		public Pair<FeatureTableItem, FeatureDataItem> CreateTableAndData(StorageLayout layout)
		{
			if (layout == null)
			{
				throw new ArgumentNullException("layout");
			}

			// Only a FeatureDataItem whose display name is exactly "FeatureData" is used here; the
			// special variants below pick the other ones.
			FeatureDataItem fdItem = (FeatureDataItem)layout.LayoutItems.Values.FirstOrDefault(li => li is FeatureDataItem && li.DisplayName == "FeatureData");
			if (fdItem == null)
			{
				throw new LayoutException("The storage layout did not define any FeatureDataItem named FeatureData.");
			}

			FeatureTableItem ftItem = (FeatureTableItem)layout.LayoutItems.Values.FirstOrDefault(li => li is FeatureTableItem);
			if (ftItem == null)
			{
				throw new LayoutException("The storage layout did not define any FeatureTableItem.");
			}

			// Both items are emptied first, so the result holds only this collection's data and no
			// earlier content.
			fdItem.Clear();
			ftItem.Clear(); 

			using (var loader = LoaderFormat.CreateLoader(layout.Platform.ProcessorType))
			{
				List<int> blockSizes = new List<int>();
				short currCmdId = -1;

				// in loader to avoid memory packet procedures
				loader.Format(new List<MemoryBlock>());

				// The empty packet is formatted once and reused for every gap in the command ids.
				byte[] memptyPacketData = loader.Data;

				foreach (var cmdId in Data.Keys)
				{
					// Because the table is indexed by command id, missing ids still need entries.
					// For example, ids 0 and 3 give four entries, with ids 1 and 2 pointing at
					// empty packets.
					if (cmdId - currCmdId != 1)
					{
						for (int nextCmdId = currCmdId + 1; nextCmdId < cmdId; nextCmdId++)
						{
							// Gaps in the command ids point to an "empty" packet in the feature data.
							blockSizes.Add(fdItem.Size);
							fdItem.AppendData(memptyPacketData);
						}
					}

					// The size before appending is the packet's offset inside the data item.
					blockSizes.Add(fdItem.Size);

					loader.ClearChunks();
					loader.Format(Data[cmdId]);

					fdItem.AppendData(loader.Data);
					currCmdId = cmdId;
				}

				foreach (var blockSize in blockSizes)
				{
					// Offsets are turned into absolute addresses only now, after all packets have
					// been appended.
					ftItem.AppendTableEntry(blockSize + fdItem.StartAddress);
				}

				return new Pair<FeatureTableItem, FeatureDataItem>(ftItem, fdItem);
			}
		}

		/// <summary>
		/// Using the <see cref="StorageLayout"/> to get the first <see cref="FeatureDataItem"/> not named FeatureData and 
		/// <see cref="FeatureTableItem"/> this method creates a containers for the feature data contained 
		/// within this instance. May merge existing data within those containers.
		/// </summary>
		/// <param name="layout">The layout.</param>
		/// <returns>Two filled layout items, a FeaturedTableItem and a FeatureDataItem</returns>
		public Pair<FeatureTableItem, FeatureDataItem> CreateTableAndDataSpecial(StorageLayout layout)
		{
			return this.CreateTableAndDataSpecial(layout, null);
		}

		/// <summary>
		/// Using the <see cref="StorageLayout"/> to get the first <see cref="FeatureDataItem"/> not named FeatureData and 
		/// <see cref="FeatureTableItem"/> this method creates a containers for the feature memory blocks contained 
		/// within this instance. May merge existing data within those containers.
		/// </summary>
		/// <param name="layout">The layout.</param>
		/// <param name="itemName">Name of the item.</param>
		/// <returns>Two filled layout items, a FeaturedTableItem and a FeatureDataItem</returns>
		public Pair<FeatureTableItem, FeatureDataItem> CreateTableAndDataSpecial(StorageLayout layout, string itemName)
		{
			// A new table item is created here, so the layout's own FeatureTableItem is left
			// untouched.
			FeatureTableItem ftItem = new FeatureTableItem();
			// This matches the exact type only, so subclasses of FeatureDataItem are skipped.
			FeatureDataItem fdItem = (FeatureDataItem)layout.LayoutItems.Values.FirstOrDefault(
				li => li.GetType() == typeof(FeatureDataItem) && li.DisplayName != "FeatureData" && (itemName == null || li.DisplayName.Equals(itemName)));

			if (fdItem == null)
			{
				throw new LayoutException("The storage layout did not define any FeatureDataItem not named FeatureData {0}", itemName == null ? " " : " but named " + itemName);
			}

			fdItem.Clear();
			ftItem.Clear();

			using (var loader = LoaderFormat.CreateLoader(layout.Platform.ProcessorType))
			{
				List<int> blockSizes = new List<int>();

				// No packets are emitted for gaps in the command ids; each feature packet follows the previous one.

				// in loader to avoid memory packet procedures
				loader.Format(new List<MemoryBlock>());

				foreach (var cmdId in this.Data.Keys)
				{
					// With no gap fill, table entry n belongs to the n-th command id present, not
					// to command id n.
					blockSizes.Add(fdItem.Size);

					loader.ClearChunks();
					loader.Format(this.Data[cmdId]);

					fdItem.AppendData(loader.Data);
				}

				foreach (var blockSize in blockSizes)
				{
					ftItem.AppendTableEntry(blockSize + fdItem.StartAddress);
				}

				return new Pair<FeatureTableItem, FeatureDataItem>(ftItem, fdItem);
			}
		}

		/// <summary>
		/// Replacements are taken from the donor in order, starting at donor index 0. For example,
		/// with values {5, 9}, master[5] becomes donor[0] and master[9] becomes donor[1]. The donor
		/// needs at least as many entries as there are values.
		/// </summary>
		public static void FeatureTableMerge(FeatureTableItem master, FeatureTableItem donor, IEnumerable<short> valuesToReplace)
		{
			if (valuesToReplace == null)
			{
				return;
			}

			int donorIndex = 0;

			foreach (var indexToReplace in valuesToReplace)
			{
				var toImport = donor[donorIndex++];

				master[indexToReplace] = toImport;
			}
		}

		public override string ToString()
		{
			return this.ToShortString();
		}

		internal string ToShortString()
		{
			return string.Format("[{0}:count={1}]", "FeatureDataCollection", this.data.Keys.Count);
		}
	}

}
