/*
 * Declares a 4-byte fixed-size layout item named ProductConfigVariant at address 0, with the
 * constant NoCrc passed to the base constructor.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using CyveZo.Ratatosk.NvramLayout;

    public class ProductConfigVariantLayoutItem : FixedSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "ProductConfigVariant";
        private const int InitialLayoutAddress = 0;
        private const bool NoCrc = true;
        private const int LayoutItemSizeInBytes = 4;

        /// <summary>
        /// This is a plain auto-property that this class does not link to the item's raw bytes.
        /// </summary>
        public string ProductConfigVariantValue { get; set; }

        public ProductConfigVariantLayoutItem(): base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {

        }
    }
}
