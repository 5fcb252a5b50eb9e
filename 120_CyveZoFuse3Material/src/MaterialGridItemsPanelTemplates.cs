/*
 * Panel template choices: Auto, Star, CollapsedAuto and seven size tiers from XXSmall to XXLarge,
 * each paired with a NoMargin variant, twenty members in all, with Auto at 0.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialGridItemsPanelTemplates
    {
        Auto,

        AutoNoMargin,

        Star,
        StarNoMargin,

        CollapsedAuto,

        CollapsedAutoNoMargin,

        XXSmallAuto,

        XXSmallAutoNoMargin,

        XSmallAuto,

        XSmallAutoNoMargin,

        SmallAuto,

        SmallAutoNoMargin,

        MediumAuto,

        MediumAutoNoMargin,

        LargeAuto,

        LargeAutoNoMargin,

        XLargeAuto,

        XLargeAutoNoMargin,

        XXLargeAuto,

        XXLargeAutoNoMargin,
    }
}
