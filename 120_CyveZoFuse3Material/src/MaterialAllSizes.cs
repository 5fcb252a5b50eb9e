/*
 * Twenty-six size names with Auto at 0 as the default; the order is not size order, since Size3
 * and Size4 come after L.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialAllSizes
    {
        Auto,

        None,

        XXXSmall,
        XXSmall,
        XSmall,
        Small,
        Medium,
        Large,
        XLarge,
        XXLarge,
        XXXLarge,
        SC,
        Size24,
        Size012,
        Empty,
        Smallest,
        Size1,
        Size2,
        Size5,
        Size6,
        Size7,
        Size8,
        Size10,
        L,
        Size3,
        Size4,
    }
}
