/*
 * Lists price points as byte values 0 to 37 with no gaps, each with a short code and a label. Most
 * codes are three characters, such as "GFP" or "Bdt", and each code appears only once in this
 * enum. GenericFacePlate is 0, so it is the default.
 */
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    public enum PricePoint : byte
    {
        /// <summary>
        /// Generic Face Plate / CDI
        /// </summary>
        [BlePropertyInformation("GFP", "Generic Face Plate / CDI")]
        GenericFacePlate = 0,

        /// <summary>
        /// Top
        /// </summary>
        [BlePropertyInformation("Top", "Top")]
        Top = 1,

        /// <summary>
        /// Prime Plus
        /// </summary>
        [BlePropertyInformation("Prp", "Prime Plus")]
        PrimePlus = 2,

        /// <summary>
        /// Plus
        /// </summary>
        [BlePropertyInformation("Pls", "Plus")]
        Plus = 3,

        /// <summary>
        /// Basic
        /// </summary>
        [BlePropertyInformation("Bas", "Basic")]
        Basic = 4,

        /// <summary>
        /// Prime
        /// </summary>
        [BlePropertyInformation("Prm", "Prime")]
        Prime = 5,

        /// <summary>
        /// Budget Top
        /// </summary>
        [BlePropertyInformation("Bdt", "Budget Top")]
        BudgetTop = 6,

        /// <summary>
        /// Budget Plus
        /// </summary>
        [BlePropertyInformation("Bdp", "Budget Plus")]
        BudgetPlus = 7,

        /// <summary>
        /// Budget Basic
        /// </summary>
        [BlePropertyInformation("Bdb", "Budget Basic")]
        BudgetBasic = 8,

        /// <summary>
        /// Flex Demo
        /// </summary>
        [BlePropertyInformation("Flx", "Flex Demo")]
        FlexDemo = 9,

        /// <summary>
        /// "DevelopmentFeature" is the only code longer than three characters, so it breaks the
        /// fixed width the other codes keep.
        /// </summary>
        [BlePropertyInformation("DevelopmentFeature", "Development Feature")]
        DevelopmentFeature = 10,

        /// <summary>
        /// PP1 sits at 11, while PP2 to PP8 come later at 31 to 37. The numbers for this family are
        /// not contiguous.
        /// </summary>
        [BlePropertyInformation("PP1", "Price Point 1")]
        PP1 = 11,

        [BlePropertyInformation("Val", "Value")]
        Value = 12,

        [BlePropertyInformation("Opn", "Openness")]
        Openness = 13,

        [BlePropertyInformation("Dsc", "Discovery")]
        Discovery = 14,

        [BlePropertyInformation("Exp", "Expand")]
        Expand = 15,

        [BlePropertyInformation("Spc", "Spectrum")]
        Spectrum = 16,

        [BlePropertyInformation("Inc", "Inclusion")]
        Inclusion = 17,

        [BlePropertyInformation("Fld", "Folded")]
        Folded = 18,

        [BlePropertyInformation("Ent", "Entry")]
        Entry = 19,

        [BlePropertyInformation("Pf1", "Performance 1")]
        Performance1 = 20,

        [BlePropertyInformation("Pf2", "Performance 2")]
        Performance2 = 21,

        [BlePropertyInformation("Ad1", "Advanced 1")]
        Advanced1 = 22,

        [BlePropertyInformation("Ad2", "Advanced 2")]
        Advanced2 = 23,

        [BlePropertyInformation("Cor", "Core")]
        Core = 24,

        [BlePropertyInformation("MsL", "Mainstream Low")]
        MainstreamLow = 25,

        /// <summary>
        /// P1 and P3 are padded to "P01" and "P03", and there is no P2 member.
        /// </summary>
        [BlePropertyInformation("P01", "P1")]
        P1 = 26,

        [BlePropertyInformation("P03", "P3")]
        P3 = 27,

        [BlePropertyInformation("Shp", "Product Shipped")]
        ProductShipped = 28,

        [BlePropertyInformation("Imp", "Impress")]
        Impress = 29,

        /// <summary>
        /// Prestige20 uses "P20", which has the same form as the padded P01 and P03 codes but
        /// belongs to a different member.
        /// </summary>
        [BlePropertyInformation("P20", "Prestige20")]
        Prestige20 = 30,

        [BlePropertyInformation("PP2", "Price Point 2")]
        PP2 = 31,

        [BlePropertyInformation("PP3", "Price Point 3")]
        PP3 = 32,

        [BlePropertyInformation("PP4", "Price Point 4")]
        PP4 = 33,

        [BlePropertyInformation("PP5", "Price Point 5")]
        PP5 = 34,

        [BlePropertyInformation("PP6", "Price Point 6")]
        PP6 = 35,

        [BlePropertyInformation("PP7", "Price Point 7")]
        PP7 = 36,

        /// <summary>
        /// PP8 is the highest value, 37.
        /// </summary>
        [BlePropertyInformation("PP8", "Price Point 8")]
        PP8 = 37
    }
}
