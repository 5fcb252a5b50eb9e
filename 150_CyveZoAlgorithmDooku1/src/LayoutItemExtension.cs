/*
 * Adds typed lookups to a layout-item dictionary. Each method fetches the entry keyed by the
 * layout item's type name and casts it, so each item must be registered under exactly that name.
 */
using CyveZo.Algorithm.Dooku1.DfsModeller1;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
namespace CyveZo.Algorithm.Dooku1 {
    public static class LayoutItemExtension
    {
        public static DfsInitLayoutItem DfsLayoutItem(this ReadOnlyDictionary<string, LayoutItem> layoutItem)
        {
            return (DfsInitLayoutItem) layoutItem[nameof(DfsInitLayoutItem)];
        }
        
        
        public static TeleCoilDfsInitLayoutItem TeleCoilDfsInitLayoutItem(this ReadOnlyDictionary<string, LayoutItem> layoutItem)
        {
            return (TeleCoilDfsInitLayoutItem) layoutItem[nameof(TeleCoilDfsInitLayoutItem)];
        }
    }
}
