using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Layout item holding the GATT database of the device: whole pages of <see cref="GattPage.PageSize"/> bytes, and the
    /// entries its definition lays out in the pages' payloads, one after the other, page by page.
    /// </summary>
    [SystemLayoutItem]
    public class GattDatabaseLayoutItem : VariableSizeLayoutItem
    {
        private readonly List<GattPage> pages = new List<GattPage>();
        private readonly List<GattEntry> entries = new List<GattEntry>();

        protected GattDatabaseLayoutItem()
            : this(GattPage.PageSize, false)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="GattDatabaseLayoutItem"/>.
        /// </summary>
        /// <param name="size">Size in bytes of the pages.</param>
        /// <param name="ignoreCrc">Set to true to indicate that CRC for this item should be ignored.</param>
        public GattDatabaseLayoutItem(int size, bool ignoreCrc)
            : base("GattDatabase", 0, size, ignoreCrc)
        {
            Size = MinimumSize + size;
            for (int number = 0; (number + 1) * GattPage.PageSize <= size; number++)
            {
                pages.Add(new GattPage(this, (byte)number));
            }
        }

        internal IEnumerable<GattPage> Pages
        {
            get { return pages; }
        }

        public IEnumerable<GattEntry> Entries
        {
            get { return entries; }
        }

        public bool ContainsEntry(string name)
        {
            return entries.Any(entry => entry.Name == name);
        }

        /// <summary>
        /// The value of the entry of that name.
        /// </summary>
        public object this[string name]
        {
            get { return entries.First(entry => entry.Name == name).Value; }
            set { entries.First(entry => entry.Name == name).Value = value; }
        }

        public bool TryGetGattEntry(string name, out GattEntry gattEntry)
        {
            gattEntry = entries.FirstOrDefault(entry => entry.Name == name);
            return gattEntry != null;
        }

        /// <summary>
        /// Reads the database definition: its DB_FIELD elements, in order.
        /// </summary>
        protected override void ReadSpecific(XElement xml)
        {
            foreach (GattEntry entry in entries)
            {
                entry.DetachFromGattDB(this);
            }
            entries.Clear();

            byte page = 0;
            int offset = 0;
            foreach (XElement field in xml.Descendants(Resources.DB_FIELD))
            {
                var entry = new GattEntry(field, page, offset);
                if (offset + entry.TotoalSize > GattPage.MaxPayloadSize)
                {
                    page++;
                    offset = 0;
                    entry = new GattEntry(field, page, offset);
                }
                if (page >= pages.Count)
                {
                    throw new LayoutException(Resources.IllegalGattEntry, entry.Name);
                }

                offset += entry.TotoalSize;
                entry.AttachToGattDB(this);
                entries.Add(entry);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (GattPage page in pages)
                {
                    page.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
