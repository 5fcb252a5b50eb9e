/*
 * Describes a four-byte layout item at address 0 with CRC disabled. ProductConfigVariantValue is a
 * separate auto-property: nothing here reads it from the item's bytes or writes it to them.
 */
using System;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Contains Product config variant.
    /// </summary>
    public class ProductConfigVariantLayoutItem : FixedSizeLayoutItem
    {
        private const String LayoutItemDisplayName = "ProductConfigVariant";
        private const Int32 InitialLayoutAddress = 0;
        private const Boolean NoCrc = true;
        private const Int32 LayoutItemSizeInBytes = 4;

        public String ProductConfigVariantValue { get; set; }

        public ProductConfigVariantLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        { }
    }
}
