using System;
using System.Collections.Generic;
using System.Linq;
using MoreLinq;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents the extended pointer table.
    /// </summary>
    /// <remarks>
    /// The pointer table is organized as defined below.
    /// <para>
    /// <list type="table">
    /// <item><term><b>Byte 1-2:</b></term><description>Data Length (2 bytes, excluding header, including table coveres the length of the table without the header offset. </description></item>
    /// <item><term><b>Byte 3-4:</b></term><description>The version of the ExtendedProtectedPointerTable. </description></item>
    /// <item><term><b>Byte 5-6:</b></term><description>Offset of item 1 in the unit.</description></item>
    /// <item><term><b>Byte 7-8:</b></term><description>Length of item 1 in the unit.</description></item>
    /// <item><term><b>Byte N-N+1:</b></term><description>Offset of item N in the unit.</description></item>
    /// <item><term><b>Byte N+2-N+3:</b></term><description>Length of item N in the unit.</description></item>
    /// </list>
    /// </para>
    /// <para>
    /// All entries i.e. the block type, the length, and any of the values are 2-byte fields 
    /// in ascending address-order, high byte first (big-endian).
    /// </para>
    /// </remarks>
    public class ExtendedProtectedPointerTable : ProtectedPointerCollection<ExtendedProtectedPointerTableEntry>
    {
        #region Constants and private fields
        private const int DefaultTableEntryCount = 6;
        private const int HeaderSize = 4;

        private const int DataLengthOffset = 0;
        private const int VersionOffset = 2;
        private const int PayloadOffset = 4;

        private const string LayoutItemDisplayName = "ExtendedProtectedPointerTable"; // The display name of this layout item, will also be used as name in custom-data result.
        private const int InitialLayoutAddress = 0;
        /// <summary>
        /// 4 header bytes plus 6 entries of 8 bytes each gives 52.
        /// </summary>
        private const int InitialSize = HeaderSize + DefaultTableEntryCount * 8;
        private const bool NoCrc = true;

        private int _version;

        #endregion

        /// <summary>
        /// Gets the pointer table. Add items to the collection to emulate item ordering in the device memory.
        /// </summary>
        /// <remarks>A maximum of 8190 entries in the table.</remarks>
        public IList<ExtendedProtectedPointerTableEntry> Table
        {
            get
            {
                // A read-only copy is returned so callers cannot change Entries without going
                // through the size update.
                return this.Entries.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the entry count of the <see cref="Table"/>.
        /// </summary>
        public int TableEntryCount
        {
            get { return this.Table.Count; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooSmall, 1), "value");
                }
                // The data length field is 16 bits, so entries times 8 plus the 4 header bytes
                // must fit, allowing at most 8191 entries.
                if (value * 8 > (ushort.MaxValue - HeaderSize))
                {
                    throw new ArgumentException(string.Format("The total byte size of the table is too big if the table entry count is {0}", value), "value");
                }
                this.SetTableEntryCount(value);
            }
        }

        /// <summary>
        /// Gets or sets the version of the items contained in the table.
        /// </summary>
        public int Version
        {
            get
            {
                return this._version;
            }
            set
            {
                if (value < 0 || value > ushort.MaxValue)
                {
                    throw new ArgumentOutOfRangeException("Version",
                                                          string.Format("The version value ({0}) is either negative or larger than 0xFFFF.",
                                                          value));
                }
                this._version = value;
            }
        }

        /// <summary>
        /// Gets the number of bytes used currently calculated as 8 * number of entries in the Table + 4 bytes for the header.
        /// </summary>
        public int HashableDataSize
        {
            // Example: 6 entries give 6 * 8 + 4 = 52.
            get { return this.TableEntryCount * 8 + HeaderSize; }
        }

        /// <summary>
        /// Gets the header bytes of this item. These bytes will be included in the name hash of the table.
        /// </summary>
        public byte[] TableHeaderBytes
        {
            // BitConverter uses the machine byte order, so the length and version bytes are
            // little-endian on common hosts.
            get { return BitConverter.GetBytes((ushort)this.HashableDataSize).Concat(BitConverter.GetBytes((ushort)this.Version)).ToArray(); }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedProtectedPointerTable"/> class.
        /// </summary>
        public ExtendedProtectedPointerTable()
            : base(LayoutItemDisplayName, InitialLayoutAddress, InitialSize, NoCrc)
        {
            for (int i = 0; i < DefaultTableEntryCount; i++)
            {
                this.Entries.Add(new ExtendedProtectedPointerTableEntry());
            }
            this.Version = 1;
        }

        /// <summary>
        /// When implemented in a deriving class should create a new item with supplied parameters.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <param name="startAddress">The start address of the item to create.</param>
        /// <param name="sizeInBytes">The size of the item to create.</param>
        /// <returns>The new item created.</returns>
        protected override ExtendedProtectedPointerTableEntry CreateItem(string name, int startAddress, long sizeInBytes)
        {
            return new ExtendedProtectedPointerTableEntry { Address = startAddress, Name = name, ReadLengthInBytes = sizeInBytes };
        }

        /// <summary>
        /// This method is called from <see cref="OnAfterRead"/> to convert the data retrieved from the IC to
        /// entries in the extended pointer table.
        /// </summary>
        public override void AfterRead()
        {
            // The length is read as unsigned, so values above 0x7FFF are not negative.
            int dataLength = (ushort)this.GetInt16(DataLengthOffset);

            // The stored length must equal the item size minus MinimumSize, or the read is
            // rejected before entries are parsed.
            if (dataLength != this.Size - MinimumSize)
            {
                throw new LayoutException(string.Format("The read size({0}) is not the expected one({1}) for item: {2}",
                                                        dataLength, this.Size - MinimumSize, this.DisplayName));
            }

            if (dataLength < HeaderSize || dataLength > UInt16.MaxValue)
            {
                throw new LayoutException(string.Format("The read size({0}) is either too big or too small for item: {1}",
                                                        dataLength, this.DisplayName));
            }

            this.Version = this.GetInt16(VersionOffset);

            int ix = PayloadOffset;

            this.Entries.Clear();

            // Each entry takes 8 bytes starting after the 4 header bytes; a length that is not 4
            // plus a multiple of 8 makes the last read go past the data.
            for (; ix < dataLength; ix += 8)
            {
                var entry = ExtendedProtectedPointerTableEntry.FromBytes(this.GetRange(ix, 8));
                this.Entries.Add(entry);
            }
            // The size is recomputed from the parsed entry count so a later write keeps the same
            // layout.
            UpdateInternalSize();
        }

        /// <summary>
        /// This method is called from <see cref="OnBeforeWrite"/> to convert the data in the collection to a
        /// valid byte format in the <see cref="LayoutItem.RawContent"/> area.
        /// </summary>
        public override void BeforeWrite()
        {
            // Clearing first keeps no stale bytes when the table has shrunk.
            this.Clear();

            List<byte> rawTable = new List<byte>();

            // Recalculate size
            this.Size = this.HashableDataSize + this.MinimumSize;

            // Build byte array
            rawTable.AddRange(this.TableHeaderBytes);
            foreach (var entry in this.Entries)
            {
                rawTable.AddRange(entry.ToBytes());
            }
            this.SetRange(0, rawTable.ToArray());
        }

        #region CustomServices
        /// <summary>
        /// Gets an enumerable collection of key-value pairs containing layout specific display strings and their corresponding values.
        /// </summary>
        /// <returns>An enumerable collection of key-value pairs.</returns>
        public override IEnumerable<KeyValuePair<string, object>> GetCustomData()
        {
            List<KeyValuePair<string, object>> data = base.GetCustomData().ToList();

            // Builds a custom collection
            string serializedEntries = new ExtendedPointerTableSerializer().ToString(this.Entries);
            string serializedNameArray =
                ArrayStringSerializer.ToString(this.Entries.Select(x => x.Name).ToArray());
            // Entries and names go in one string split by a tab; SetCustomData expects exactly two
            // parts.
            string serializedResult = serializedEntries + '\t' + serializedNameArray;
            data.Add(new KeyValuePair<string, object>("Table", serializedResult));

            return data;
        }

        /// <summary>
        /// Sets (overrides) the collection of key-value pairs containing layout specific data.        
        /// </summary>
        /// <param name="data">The enumerable collection of key value pairs.</param>
        /// <exception cref="System.ArgumentException">Unexpected key is found in the collection of key-value pairs.</exception>
        /// <exception cref="System.FormatException">A value in the collection of  key-value pairs could not be parsed to the expected formatting.</exception>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, object>> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Entries are cleared before validation, so a corrupt input leaves the table empty.
            this.Entries.Clear();

            IList<KeyValuePair<string, object>> guardedList = (data as IList<KeyValuePair<string, object>> ?? data.ToList());

            KeyValuePair<string, object> tableCustomData = guardedList.FirstOrDefault(x => x.Key.Equals("Table"));
            // A missing key gives the default pair, whose null Key marks the element as not found.
            if (tableCustomData.Key.IsNullOrEmpty())
            {
                throw new FirmwareException("No pointer table element was found in the supplied custom data.");
            }
            
            string[] tableCustomDataParts = ((string)tableCustomData.Value).Split('\t');
            if (tableCustomDataParts.Length != 2)
            {
                throw new FirmwareException("There was a corruption in the pointer table custom data.");
            }

            IList<ExtendedProtectedPointerTableEntry> newEntries = new ExtendedPointerTableSerializer().FromString(tableCustomDataParts[0]);

            string[] nameArray = (string[])ArrayStringSerializer.FromString(tableCustomDataParts[1], typeof(string));
            // Names are matched to entries by position, so both lists must have the same length.
            if (newEntries.Count != nameArray.Length)
            {
                throw new FirmwareException("There was a corruption in the pointer table custom data.");
            }

            int ix = 0;

            foreach (var entry in newEntries)
            {
                this.Entries.Add(entry);
            }

            foreach (var tableEntry in this.Entries)
            {
                tableEntry.Name = nameArray[ix];
                ix++;
            }

            // The Table key is removed so the base class does not reject it as an unknown key.
            base.SetCustomData(guardedList.Where(x => !x.Key.Equals("Table")));
            this.UpdateInternalSize();
        }

        /// <summary>
        /// Sets (overrides) the collection of key-value pairs containing layout specific data. 
        /// </summary>
        /// <param name="data">The enumerable collection of key value pairs.</param>
        /// <exception cref="System.ArgumentException">Unexpected key is found in the collection of key-value pairs.</exception>
        /// <exception cref="System.FormatException">A value in the collection of  key-value pairs could not be parsed to the expected formatting.</exception>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            this.SetCustomData(data.Select(x => new KeyValuePair<string, object>(x.Key, x.Value)));
        }
        #endregion

        private void SetTableEntryCount(int entryCount)
        {
            // Check if the count is different from the present and adjust properly
            if (entryCount > this.Entries.Count)
            {
                int missingEntries = entryCount - this.Entries.Count;
                for (int ix = 0; ix < missingEntries; ix++)
                {
                    this.Entries.Add(new ExtendedProtectedPointerTableEntry());
                }
            }
            else if (entryCount < this.Entries.Count)
            {
                int surplusEntries = this.Entries.Count - entryCount;
                while (surplusEntries-- > 0)
                {
                    // Entries are removed from the end, so the first ones keep their position.
                    this.Entries.RemoveAt(this.Entries.Count - 1);
                }
            }
            this.UpdateInternalSize();
        }

        /// <summary>
        /// Updates the internal size of the <see cref="ExtendedProtectedPointerTable"/>. The internal size will 
        /// be the 8 bytes multiplied by the number of entries plus the size of the header which is always 
        /// present.
        /// </summary>
        protected override void UpdateInternalSize()
        {
            // Example: 6 entries with MinimumSize 4 give 8 * 6 + 4 + 4 = 56.
            this.Size = 8 * this.Entries.Count + HeaderSize + this.MinimumSize;
        }
    }
}
