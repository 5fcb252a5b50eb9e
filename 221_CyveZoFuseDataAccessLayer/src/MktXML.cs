/*
 * Gathers the names of the market XML root, family and product elements. It also holds the
 * attributes for private label, partial file and maximum program number, and the market and
 * factory market file names.
 */
namespace CyveZo.Fuse.DataAccessLayer
{
    internal static class MktXml
    {
        internal const string EleRoot = "Market";
        internal const string EleFamilies = "Families";
        internal const string EleFamily = "Family";
        internal const string EleProducts = "Products";
        internal const string EleProduct = "Product";
        internal const string AttrIsPL = "IsPL";
        internal const string AttrPartial = "IsPartial";
        internal const string AttrMaxProgramNumber = "MaxProgramNumber";

        internal const string MarketFile = "Market.mkt";
        internal const string FactoryMarketFile = "FactoryMarket.mkt";
    }
}
