using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Stored as a byte; every code is exactly three characters.
    /// </summary>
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

        [BlePropertyInformation("DevelopmentFeature", "Development Feature")]
        DevelopmentFeature = 10
    }
}
