using System.Data;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Layout item whose size is given by its layout; no length is stored with it.
    /// </summary>
    public class FixedSizeLayoutItem : LayoutItem
    {
        /// <summary>
        /// Start address, size and name of an item made without them; the configuration or the layout file sets the real ones.
        /// </summary>
        protected const int Start = 0;
        protected const short FixedSize = 2;
        protected const string FixedName = "FixedSizeLayoutItem";

        protected FixedSizeLayoutItem()
            : this(FixedName, Start, FixedSize, false)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="FixedSizeLayoutItem"/> whose data is checked by CRC.
        /// </summary>
        public FixedSizeLayoutItem(string name, int address, int size)
            : this(name, address, size, false)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="FixedSizeLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="address">Start address of the layout item.</param>
        /// <param name="size">Size in bytes of the layout item.</param>
        /// <param name="ignoreCrc">Set to true to indicate that CRC for this item should be ignored.</param>
        public FixedSizeLayoutItem(string name, int address, int size, bool ignoreCrc)
            : base(name, address, size, ignoreCrc, false)
        {
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="FixedSizeLayoutItem"/>.
        /// </summary>
        /// <param name="row">The row in the database with all the information needed to create the item.</param>
        protected FixedSizeLayoutItem(DataRow row)
            : base(row, false)
        {
        }
    }
}
