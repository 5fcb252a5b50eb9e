/*
 * Declares the Obrirex palette with the same static read-only fields as the other editions, built
 * once from hex strings. It is centred on #FF005694, which also replaces #FF212527 in the primary
 * control's pressed, checked and border values, the tertiary control's background and border, and
 * the list border. Darker steps #FF014E88 and #FF0E4580 serve hover and pressed states, and list
 * text states use #FF49AFE8. Navigation uses #FF005597, a different string from #FF005694, so
 * editing the main blue does not change navigation.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Obrirex;

/// <summary>
/// Colour palette for the Obrirex edition. Blue replaces the dark neutral in the primary and
/// tertiary control states, not only in the accent.
/// </summary>
public static class BrandCyveZoColors
{
    public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
    public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
    public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
    /// <summary>
    /// Tertiary text takes #FF005694.
    /// </summary>
    public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// Pressed and Checked fill with #FF005694 behind white text, and the border uses the same
    /// value. In the other editions, these three take #FF212527.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// The checked check mark uses #FF005694, while hover, pressed and border stay #FFB2B7BB.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// The secondary control steps from #FF005694 at rest to #FF014E88 on hover and #FF0E4580 when
    /// pressed or checked. The border matches the pressed value, and the text is white throughout.
    /// </summary>
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF014E88");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF0E4580");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF0E4580");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF0E4580");
    /// <summary>
    /// At rest, the tertiary control is white on #FF005694. On hover, pressed and checked, it turns
    /// white with text in #FF014E88 instead of black, the same string as the secondary hover
    /// background.
    /// </summary>
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF014E88");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FF014E88");
    public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF014E88");
    public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// All three list text states share #FF49AFE8, so hover, pressed and checked look the same. The
    /// list border below is #FF005694.
    /// </summary>
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF49AFE8");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF49AFE8");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF49AFE8");
    public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF005694");
    public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// Secondary list text is #FF005694 here, where the other editions use black.
    /// </summary>
    public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF005694");
    /// <summary>
    /// Cell header and cell strings equal those of the other editions.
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
    /// Overlay background and border use #E6000000, and the text is opaque white.
    /// </summary>
    public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
    public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
    /// <summary>
    /// Checked navigation fill and border use #FF005597, with white text. Primary and tertiary
    /// navigation match each other, but neither follows a change to #FF005694.
    /// </summary>
    public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF005597");
    public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF005597");
    public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF005597");
    public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF005597");
}
