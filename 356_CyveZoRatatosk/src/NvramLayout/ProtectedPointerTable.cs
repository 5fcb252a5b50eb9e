using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Represents a pointer table, consisting of an ordered collection of
    /// protected pointers, each pointing at different layout item in the
    /// NVRAM layout.
    /// </summary>
    public class ProtectedPointerTable : ProtectedPointerCollection<ProtectedPointerTableEntry>
    {
        #region Constants

        /// <summary>
        /// Defines default number of pointers in a new table.
        /// </summary>
        private const int DefaultTableSize = 6;

        /// <summary>
        /// Defines which display name will be used for the pointer table when added to the storage layout.
        /// </summary>
        private const string LayoutItemDisplayName = "ProtectedPointerTable";

        /// <summary>
        /// Defines which layout address is used as initial value, when pointer table is added to a storage layout.
        /// </summary>
        private const int InitialLayoutAddress = 0;

        /// <summary>
        /// Defines the initial size of the pointer table. The value should fit to the initial number of
        /// ProtectedPointers. The size will grow and shrink depending on the number of ProtectedPointers in
        /// the table.
        /// </summary>
        private const int InitialSize = 6 * 4;

        /// <summary>
        /// Defines the size in bytes of a single table entry.
        /// </summary>
        private const int EntrySizeInBytes = 4;

        /// <summary>
        /// Defines if the pointer table should use a CRC when read or not.
        /// </summary>
        /// <remarks>
        /// This has to be true, as it is not possible to make space for a CRC within a given
        /// ProtectedPointerTableEntry. Because it is a collection and all element(Entries) together must
        /// fit into 16 bit alignment. E.g. 6 entries is 24 bytes, if each element is protected by a 16 bit CRC
        /// it will no longer be 16 bit aligned.
        /// </remarks>
        private const bool NoCrc = true;

        #endregion

        #region Fields

        /// <summary>
        /// Returns an ordered read only collection of protected pointer (or table entries) for the table.
        /// </summary>
        /// <value>Read only collection of protected pointers.</value>
        public IList<ProtectedPointerTableEntry> Table => Entries.ToList().AsReadOnly();

        /// <summary>
        /// Control the number of <see cref="ProtectedPointerTableEntry"/> in the pointer table.
        /// </summary>
        /// <remarks>Setter will resize the table to match the given input</remarks>
        public int TableEntryCount
        {
            // Table builds a new read-only copy, so each read of the count copies the entries.
            get => Table.Count;
            set
            {
                // At least one entry is required; a zero count would also give a zero Size.
                if (value < 1)
                {
                    throw new ArgumentException(string.Format(Resources.SizeTooSmall, "1"), nameof(value));
                }
                SetTableSize(value);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedPointerTable"/> class.
        /// </summary>
        public ProtectedPointerTable()
            : base(LayoutItemDisplayName, InitialLayoutAddress, InitialSize, NoCrc)
        {
            // Added before Initialize runs, so these empty entries get no layout item listeners.
            for (int tableIndex = 0; tableIndex < DefaultTableSize; tableIndex++)
            {
                Entries.Add(new ProtectedPointerTableEntry());
            }
            // Six entries of four bytes each give Size 24, which matches InitialSize.
            UpdateInternalSize();
        }

        #endregion // Constructors

        #region LayoutItem Implementation

        /// <inheritdoc/>
        public override void AfterRead()
        {
            int index = 0;

            Entries.Clear();

            // Size is in bytes and each entry takes 4, so 24 bytes read back as 6 entries; the
            // existing entries are thrown away first.
            while (index < Size)
            {
                var protectedPointer = ProtectedPointerTableEntry.FromBytes(GetRange(index, EntrySizeInBytes));
                Entries.Add(protectedPointer);

                index = index + EntrySizeInBytes;
            }

            // Recomputed from the entries actually read, so Size stays a multiple of 4.
            UpdateInternalSize();
        }

        /// <inheritdoc/>
        public override void BeforeWrite()
        {
            // Entries are written back to back in table order from offset 0, the layout AfterRead
            // expects.
            var protectedPointersBytes = new List<byte>();

            foreach (ProtectedPointerTableEntry item in Entries)
            {
                byte[] protectedPointerBytes = item.ToBytes();
                protectedPointersBytes.AddRange(protectedPointerBytes);
            }

            SetRange(0, protectedPointersBytes.ToArray());
        }

        /// <inheritdoc/>
        public override System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> GetCustomData()
        {
            // Base data is kept and the table is appended under the key "Table".
            var customData = base.GetCustomData().ToList();

            // serializes the Entries
            var pointerTableSerializer = new PointerTableSerializer().ToString(Entries);

            // serializes the names of the Entries
            var pointerTableNames = ArrayStringSerializer.ToString(Entries.Select(x => x.Name).ToArray());
            
            // string of #ProtectedPointerTable#<tab>#Entries Names#
            var pointerTable = $"{pointerTableSerializer}\t{pointerTableNames}";

            customData.Add(new System.Collections.Generic.KeyValuePair<string, object>("Table", pointerTable));

            return customData;
        }

        /// <inheritdoc/>
        public override void SetCustomData(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Entries are cleared before validation, so a malformed input leaves the table empty.
            Entries.Clear();

            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, object>> dataAsList =
                data as System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, object>> ?? data.ToList(); // Don't enumerate multiple times

            // A missing key gives a default pair with a null Key; the null check below turns that
            // into a FirmwareException.
            System.Collections.Generic.KeyValuePair<string, object> pointerTable = dataAsList.FirstOrDefault(x => x.Key.Equals("Table"));

            if (pointerTable.Key.IsNullOrEmpty())
            {
                throw new FirmwareException("No pointer table element was found in the supplied custom data.");
            }

            // Exactly two tab-separated parts are expected: the serialized table, then the entry
            // names.
            var sections = ((string)pointerTable.Value).Split('\t');

            if (sections.Length != 2)
            {
                throw new FirmwareException("There was a corruption in the pointer table custom data.");
            }

            var serializedTable = sections[0];
            var entries = new PointerTableSerializer().FromString(serializedTable);

            var names = (string[])ArrayStringSerializer.FromString(sections[1], typeof(string));

            // Every entry needs one name by position, so the two counts must match.
            if (entries.Count != names.Length)
            {
                throw new FirmwareException("There was a corruption in the pointer table custom data.");
            }

            int renameIndex = 0;
            foreach (ProtectedPointerTableEntry entry in entries)
            {
                Entries.Add(entry);
            }

            //Assign new names
            foreach (ProtectedPointerTableEntry entry in Entries)
            {
                entry.Name = names[renameIndex];
                renameIndex++;
            }

            // The "Table" key is removed so the base class only sees the keys it knows.
            base.SetCustomData(dataAsList.Where(x => !x.Key.Equals("Table"))); //All the other data remains unchanged

            UpdateInternalSize();
        }

        /// <inheritdoc/>
        public override void SetCustomData(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> data)
        {
            // String values are wrapped as objects, so the "Table" text takes the same parsing
            // path.
            SetCustomData(data.Select(x => new System.Collections.Generic.KeyValuePair<string, object>(x.Key, x.Value)));
        }

        #endregion // LayoutItem Implementation

        #region Methods

        /// <summary>
        /// Set the size of the pointer table TO size
        /// </summary>
        /// <param name="size">number of <see cref="ProtectedPointerTableEntry"/> the <see cref="ProtectedPointerTable"/> should have after this operation</param>
        public void SetTableSize(int size)
        {
            if (size < 1)
            {
                throw new ArgumentException(string.Format(Resources.SizeTooSmall, "1"), nameof(size));
            }

            // Growing appends empty entries at the end; shrinking drops entries from the end, so
            // the entries kept keep their positions.
            if (size > Entries.Count)
            {
                //Fill list with empty entries
                int difference = size - Entries.Count;
                for (int i = 0; i < difference; i++)
                {
                    Entries.Add(new ProtectedPointerTableEntry());
                }
            }
            else if (size < Entries.Count)
            {
                int difference = Entries.Count - size;
                while (difference-- > 0)
                {
                    // Each removal raises CollectionChanged, which detaches the removed entry from
                    // its layout item.
                    Entries.RemoveAt(Entries.Count - 1);
                }
            }
            //else size == Entries.Count do nothing

            UpdateInternalSize();
        }

        /// <summary>
        /// Clear the table and set the table size according to size
        /// </summary>
        /// <param name="size">number of <see cref="ProtectedPointerTableEntry"/> in the new configuration</param>
        public void ResetTable(int size)
        {
            if (size < 1)
            {
                throw new ArgumentException(string.Format(Resources.SizeTooSmall, "1"), nameof(size));
            }

            // Clear raises Reset without OldItems, so old entries keep their layout item
            // subscriptions.
            Entries.Clear();
            for (int i = 0; i < size; i++)
            {
                Entries.Add(new ProtectedPointerTableEntry());
            }

            UpdateInternalSize();
        }

        /// <summary>
        /// Clear the table and set the table size to default
        /// </summary>
        public void ResetTable()
        {
            ResetTable(DefaultTableSize);
        }

        #endregion // methods

        #region ProtectedPointerCollection Implementation

        protected override ProtectedPointerTableEntry CreateItem(string name, int startAddress, long sizeInBytes)
        {
            return new ProtectedPointerTableEntry
            {
                ReadLengthInBytes = sizeInBytes,
                Address = startAddress,
                Name = name
            };
        }
        protected override void UpdateInternalSize()
        {
            // Four bytes per entry; for example 10 entries give a Size of 40.
            Size = EntrySizeInBytes * Entries.Count;
        }


        #endregion // ProtectedPointerCollection Implementation
    }
}
