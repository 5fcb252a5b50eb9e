/*
 * Supplies, per brand, a table from technology-level label to a predicate that decides whether a
 * product belongs to that level. GetFor picks the table and falls back to the CyveZo one, so
 * callers can test each product against every entry. SupportsTechnologyListFilters tells whether a
 * brand should get these filters at all. Most predicates compare only PricePoint, so the same
 * price point carries different labels per brand, while some labels also inspect ModelName or
 * AlgoPackage.
 */
using CyveZo.XPlatform.Common;
using Brand = CyveZo.XPlatform.Common.Brand;
using BleIdentifier = CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Fitting.LaunchPad.Models
{
    /// <summary>
    /// Each table is a shared static dictionary, so GetFor hands callers the same instance every
    /// time.
    /// </summary>
    public static class TechnologyLevelList
    {
        /// <summary>
        /// Brands not listed, including those without filter support, fall back to the CyveZo
        /// table.
        /// </summary>
        public static Dictionary<string, Func<Markets.Products.Product, bool>> GetFor(Brand brand) =>
            brand switch
            {
                Brand.Obrirex => Obrirex,
                Brand.Telriria => Telriria,
                Brand.DorriDor => TorriRen,
                Brand.Fenvora => Fenvora,
                _ => CyveZo
            };

        /// <summary>
        /// Bellera offers no technology level filters.
        /// </summary>
        public static bool SupportsTechnologyListFilters(this Brand brand) =>
            brand != Brand.Bellera;

        /// <summary>
        /// Default table; it has no entry for PP2, so a PP2 product matches no label here.
        /// </summary>
        private static readonly Dictionary<string, Func<Markets.Products.Product, bool>> CyveZo
            = new Dictionary<string, Func<Markets.Products.Product, bool>>
            {
                { "9",  p => p.PricePoint == BleIdentifier.PricePoint.PP1 },
                { "7",  p => p.PricePoint == BleIdentifier.PricePoint.PP3 },
                { "5",  p => p.PricePoint == BleIdentifier.PricePoint.PP4 },
                { "4",  p => p.PricePoint == BleIdentifier.PricePoint.PP5 },
                { "3",  p => p.PricePoint == BleIdentifier.PricePoint.PP6 },
                { "2",  p => p.PricePoint == BleIdentifier.PricePoint.PP7 },
                { "1",  p => p.PricePoint == BleIdentifier.PricePoint.PP8 },
            };

        /// <summary>
        /// Labels differ per brand for the same price point, for example PP1 is "9" for CyveZo but
        /// "17" for Obrirex.
        /// </summary>
        private static readonly Dictionary<string, Func<Markets.Products.Product, bool>> Obrirex
            = new Dictionary<string, Func<Markets.Products.Product, bool>>
            {
                { "17",  p => p.PricePoint == BleIdentifier.PricePoint.PP1 },
                { "9",  p => p.PricePoint == BleIdentifier.PricePoint.PP3 },
                { "6",  p => p.PricePoint == BleIdentifier.PricePoint.PP4 },
                { "4",  p => p.PricePoint == BleIdentifier.PricePoint.PP5 },
                { "3",  p => p.PricePoint == BleIdentifier.PricePoint.PP6 },
                { "2",  p => p.PricePoint == BleIdentifier.PricePoint.PP7 },
                { "1",  p => p.PricePoint == BleIdentifier.PricePoint.PP8 },
            };

        /// <summary>
        /// Used for Brand.DorriDor; it has six labels and no entry for PP2 or PP7, so such products
        /// match none.
        /// </summary>
        private static readonly Dictionary<string, Func<Markets.Products.Product, bool>> TorriRen
            = new Dictionary<string, Func<Markets.Products.Product, bool>>
            {
                { "6",  p => p.PricePoint == BleIdentifier.PricePoint.PP1 },
                { "5",  p => p.PricePoint == BleIdentifier.PricePoint.PP3 },
                { "4",  p => p.PricePoint == BleIdentifier.PricePoint.PP4 },
                { "3",  p => p.PricePoint == BleIdentifier.PricePoint.PP5 },
                { "2",  p => p.PricePoint == BleIdentifier.PricePoint.PP6 },
                { "1",  p => p.PricePoint == BleIdentifier.PricePoint.PP8 },
            };

        /// <summary>
        /// PP5 is split by model name. A name containing 3S matches "3S", and any other non-null
        /// name matches "2". A null ModelName matches neither, because the first test falls back to
        /// false and the second to !true. Label "1S" is PP7, while "1" is PP6.
        /// </summary>
        private static readonly Dictionary<string, Func<Markets.Products.Product, bool>> Telriria
            = new Dictionary<string, Func<Markets.Products.Product, bool>>
            {
                { "5",  p => p.PricePoint == BleIdentifier.PricePoint.PP1 },
                { "4",  p => p.PricePoint == BleIdentifier.PricePoint.PP3 },
                { "3",  p => p.PricePoint == BleIdentifier.PricePoint.PP4 },
                { "3S", p => p.PricePoint == BleIdentifier.PricePoint.PP5 && (p.ModelName?.Contains("3S") ?? false) },
                { "2",  p => p.PricePoint == BleIdentifier.PricePoint.PP5 && !(p.ModelName?.Contains("3S") ?? true) },
                { "1S", p => p.PricePoint == BleIdentifier.PricePoint.PP7 },
                { "1",  p => p.PricePoint == BleIdentifier.PricePoint.PP6 },
            };

        /// <summary>
        /// Label "6" needs PP2, a ModelName containing 6, and AlgoPackage AP1 or AP2. A PP2 product
        /// that fails any of these, or has a null ModelName, matches no label. Example: PP2, model
        /// X6, AP3 gives no match.
        /// </summary>
        private static readonly Dictionary<string, Func<Markets.Products.Product, bool>> Fenvora
            = new Dictionary<string, Func<Markets.Products.Product, bool>>
            {
                { "9",  p => p.PricePoint == BleIdentifier.PricePoint.PP1 },
                { "7",  p => p.PricePoint == BleIdentifier.PricePoint.PP3 },
                { "6",  p => p.PricePoint == BleIdentifier.PricePoint.PP2 && p.ModelName?.Contains("6") == true
                           && (p.AlgoPackage == BleIdentifier.AlgoPackage.AP1 || p.AlgoPackage == BleIdentifier.AlgoPackage.AP2) },
                { "5",  p => p.PricePoint == BleIdentifier.PricePoint.PP4 },
                { "4",  p => p.PricePoint == BleIdentifier.PricePoint.PP5 },
                { "3",  p => p.PricePoint == BleIdentifier.PricePoint.PP6 },
                { "2",  p => p.PricePoint == BleIdentifier.PricePoint.PP7 },
                { "1",  p => p.PricePoint == BleIdentifier.PricePoint.PP8 },
            };
    }
}
