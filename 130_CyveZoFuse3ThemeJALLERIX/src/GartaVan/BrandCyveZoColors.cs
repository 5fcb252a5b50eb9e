/*
 * Declares the GartaVan palette with the same static read-only pattern and field names as the
 * Alreza palette, and with equal strings wherever the Alreza values are neutral. The accent is
 * #FF56A846, with #FF458638 as its one darker step. Where Alreza uses a third, deeper accent for
 * pressed, checked and border, this palette uses plain black #FF000000. Checked navigation text is
 * #FF13110C instead of white, and that string appears nowhere else in the palette.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.GartaVan;

/// <summary>
/// Colour palette for the GartaVan edition. The members and most values are the same as in the
/// other editions; the green accent is the difference.
/// </summary>
public static class BrandCyveZoColors
{
    /// <summary>
    /// The Disabled values repeat the Alreza strings exactly.
    /// </summary>
    public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
    public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
    public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
    /// <summary>
    /// Tertiary text shows the accent #FF56A846.
    /// </summary>
    public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// The primary control group contains no accent. Pressed and Checked use the dark neutral
    /// #FF212527 behind white text, as in Alreza.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// Only the checked check mark takes the green accent. Hover, pressed and border stay
    /// #FFB2B7BB.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// The secondary control rests at #FF56A846 and darkens to #FF458638 on hover.
    /// </summary>
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF458638");
    /// <summary>
    /// Pressed and Checked drop to black. The border at the end of this group is also black, so it
    /// matches these two states rather than the green rest state. White text reads on both green
    /// and black.
    /// </summary>
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// The tertiary control uses the same neutral values as Alreza: white text on #FF212527 at
    /// rest, black on white in the other states.
    /// </summary>
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// List text uses #FF458638 for both hover and pressed, so the two states look the same here,
    /// unlike Alreza. Checked uses the brighter #FF56A846.
    /// </summary>
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF458638");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF458638");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
    public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// Cell header and cell values equal the other editions' strings, so none of these rows changes
    /// with the brand.
    /// </summary>
    public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
    public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
    public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");
    /// <summary>
    /// The overlay uses #E6000000 for both background and border, so the two blend, with white text
    /// on top.
    /// </summary>
    public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
    public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
    /// <summary>
    /// Navigation fill and border take the accent, and primary and tertiary navigation are
    /// identical.
    /// </summary>
    public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF56A846");
    /// <summary>
    /// Checked navigation text is #FF13110C on the green fill, where Alreza and Obrirex put white.
    /// </summary>
    public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
    public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF56A846");
    public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
    public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF56A846");
}
