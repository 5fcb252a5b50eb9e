using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// LayoutItem with a size that, by default, is preceded by a header indicating the size of the item.
    /// </summary>
    public class VariableSizeLayoutItem : LayoutItem
    {
        /// <summary>
        /// The parameterless form starts at address zero with a size of 4 and CRC checking on,
        /// leaving the real values to whatever fills it in later.
        /// </summary>
        protected VariableSizeLayoutItem()
            : this("VariableSizeLayoutItem", 0, 4, false)
        {
        }
        
        /// <summary>
        /// Instantiates a new instance of <see cref="VariableSizeLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="address">Start address of the layout item.</param>
        /// <param name="size">Size in words of the layout item.</param>
        public VariableSizeLayoutItem(string name, int address, int size)
            : this(name, address, size, false)
        {
        }
        
        /// <summary>
        /// Instantiates a new instance of <see cref="VariableSizeLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="address">Start address of the layout item.</param>
        /// <param name="size">Size in words of the layout item.</param>
        /// <param name="ignoreCrc">Set to true to indicate that CRC for this item should be ignored.</param>
        public VariableSizeLayoutItem(string name, int address, int size, bool ignoreCrc)
            : base(name, address, size, ignoreCrc, true, false, 0)
        {
        }
        
        /// <summary>
        /// Instantiates a new instance of <see cref="VariableSizeLayoutItem"/>.
        /// </summary>
        /// <param name="name">Name of the layout item.</param>
        /// <param name="address">Start address of the layout item.</param>
        /// <param name="size">Size in words of the layout item.</param>
        /// <param name="ignoreCrc">Set to true to indicate that CRC for this item should be ignored.</param>
        /// <param name="includeIntegrityCheckAlgorithm">Set to true to indicate that integrity check algorithm of the given algorithm should be included in the serialized layout.</param>
        /// <param name="integrityCheckAlgorithm">The algorithm used in write/read the integrity check algorithm. Only applicable if ignoreCrc is false</param>
        public VariableSizeLayoutItem(string name, int address, int size, bool ignoreCrc, bool includeIntegrityCheckAlgorithm, IntegrityCheckAlgorithm integrityCheckAlgorithm)
            : base(name, address, size, ignoreCrc, true, includeIntegrityCheckAlgorithm, integrityCheckAlgorithm)
        {
        }

        /// <summary>
        /// Sets the custom data from the given data. The custom data of the layout item will be preserved even when the layout is 'hard saved'.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <remarks>In case if the number of bytes for length is 2, the size custom data is truncated if it is larger than 65535</remarks>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            // A two-byte length header can hold at most 65535, so a larger "Size" entry is clamped
            // to ushort.MaxValue here rather than overflowing the header, e.g. "70000" becomes
            // "65535".
            if (NumberOfBytesForLength == 2)
            {
                base.SetCustomData(data.Select(e =>
                {
                    uint size;
                    // Only a "Size" value that parses as uint is touched; a non-numeric or
                    // negative size passes through unchanged, as do all other keys.
                    if (e.Key == "Size" && uint.TryParse(e.Value, out size) && size > 65535)
                    {
                        return new KeyValuePair<string, string>("Size", ushort.MaxValue.ToString());
                    }
                    return e;
                }));
            }
            else
            {
                // With any other header width the custom data is passed on untouched.
                base.SetCustomData(data);
            }
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="VariableSizeLayoutItem"/>.
        /// </summary>
        /// <param name="row">The row in the database with all the information needed to create the item.</param>
        protected VariableSizeLayoutItem(DataRow row) : base(row, true)
        {
        }
    }
}
