using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Layout item holding a value of different information in the system
    /// </summary>
    public sealed class SystemInformationItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Four bytes at address 82, initialised to zero so a new item never carries stale data.
        /// </summary>
        public SystemInformationItem() : base("SystemInformationItem", 82, 4/*bytes*/, true)
        {
            Information = 0;
        }

        /// <summary>
        /// Gets or sets system information
        /// </summary>
        public int Information
        {
            get
            {
                return GetInt32(0);
            }

            set
            {
                SetData(0, value);
            }
        }
    }
}
