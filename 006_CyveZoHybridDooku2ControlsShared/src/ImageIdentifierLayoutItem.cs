/*
 * Maps two fields straight onto an 8-byte layout item with no separate buffer. A 2-byte
 * configuration version sits at bytes 0-1 and a 4-byte unsigned identifier at bytes 2-5. Reads and
 * writes go directly through GetRange/SetRange and GetUInt32/SetData on the item. These properties
 * leave bytes 6-7 alone.
 */
namespace CyveZo.Hybrid.Dooku2.Controls.Shared
{
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.NvramLayout;

    public class ImageIdentifierLayoutItem : FixedSizeLayoutItem
    {
        #region LayoutItemFunctions

        private const string LayoutItemDisplayName = "ImageIdentifier";
        private const int InitialLayoutAddress = 0;
        private const bool NoCrc = false;

        private const int ConfigurationVersionSize = 2;
        private const int BleIdentifierSize = 4;
        private const int LayoutItemSizeInBytes = 8;

        private const int ConfigurationVersionOffset = 0;
        /// <summary>
        /// 0 + 2 = 2, so the identifier starts right after the version.
        /// </summary>
        private const int BleIdentifierOffset = ConfigurationVersionOffset + ConfigurationVersionSize;
        #endregion

        public ImageIdentifierLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
        }

        public byte[] ConfigurationVersion
        {
            get
            {
                return this.GetRange(ConfigurationVersionOffset, ConfigurationVersionSize);
            }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }

                // Null or wrong-length input throws before the item changes.
                if (value.Length != ConfigurationVersionSize)
                {
                    throw new LayoutException("Expected the length is: {0}", ConfigurationVersionSize);
                }

                this.SetRange(ConfigurationVersionOffset, value);
            }
        }

        public uint BleIdentifier
        {
            get
            {
                return this.GetUInt32(BleIdentifierOffset);
            }

            set
            {
                this.SetData(BleIdentifierOffset, value);
            }
        }
    }
}
