/*
 * Holds the Bellera theme group: an empty BrandNamespace that ToBrandNamespace returns for
 * Brand.Bellera, and static classes of colours, corner radii, border thicknesses, font strings and
 * an image brand string. GetBrandColor maps Brand.Bellera to BrandCyveZoColors here and reads the
 * public static field whose name equals the string it is given, so field names act as lookup keys
 * that the compiler never checks. Every value is a static readonly field, set once when its class
 * is first used and shared by all callers. The disabled, cell header, cell and Other colours equal
 * the GN group's, as do the radii, thicknesses and font strings.
 */
using System.Reflection;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Bellera;

/// <summary>
/// Empty marker type. ToBrandNamespace returns it to identify the Bellera theme group.
/// </summary>
public class BrandNamespace
{
}

/// <summary>
/// The field names must match the DRANOZA colour class exactly, because GetBrandColor looks them
/// up by name via reflection. A missing or misspelled field yields a default colour for this label.
/// </summary>
public static class BrandCyveZoColors
{
    /// <summary>
    /// The three disabled colours hold the same strings as GN's, so disabled controls look alike
    /// under either group.
    /// </summary>
    public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
    public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
    public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// GetField is called without IgnoreCase, so a lookup must match the name exactly:
    /// "PrimaryTextCyveZoColor" finds this field, but "primaryTextCyveZoColor" finds none and
    /// GetBrandColor returns a default CyveZoColor. Renaming a field still compiles, but lookups by
    /// the old name then get that default.
    /// </summary>
    public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
    /// <summary>
    /// Worked lookup: GetBrandColor(Brand.Bellera, "TertiaryTextCyveZoColor") picks this class and
    /// returns the colour built from "#FF499AB4", while a brand without its own case falls back to
    /// GN and gets "#FFEA7200" for the same name.
    /// </summary>
    public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// Hover reuses "#FFF2F2F2", the QuaternaryTextCyveZoColor string, while Pressed, Checked and
    /// the border below share "#FF212527".
    /// </summary>
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// Hover keeps the resting black foreground, where GN switches to white on hover; Pressed and
    /// Checked turn white against the "#FF212527" background.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
    /// <summary>
    /// The four Check fields end in their state name without the CyveZoColor suffix, so callers
    /// must ask for "PrimaryControlCheckHover", not "PrimaryControlCheckHoverCyveZoColor".
    /// </summary>
    public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// The secondary background changes string from rest to hover to pressed, with Checked and the
    /// border equal to Pressed; every secondary foreground is white.
    /// </summary>
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF2999AB");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF1E94A9");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF1E94A9");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF1E94A9");
    /// <summary>
    /// The tertiary control swaps its colours: at rest a "#FF212527" background with white text,
    /// and on hover, pressed and checked a white background with black text. GN makes that swap
    /// only for checked. The border equals the resting background.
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
    /// Hover and checked list foregrounds use "#FF499AB4", and pressed uses "#FF2999AB", the string
    /// of the secondary hover background.
    /// </summary>
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF2999AB");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// Black here, where GN uses its accent string for the secondary list foreground.
    /// </summary>
    public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// From here through OtherBorderCyveZoColor each value matches GN's field of the same name, so
    /// editing one class alone makes the two groups differ.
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
    /// These are the only values here whose first two hex digits are not FF. They match the
    /// DRANOZA entries of the same names.
    /// </summary>
    public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
    public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
    /// <summary>
    /// Checked navigation entries use "#FF499AB4" for background and border with a white
    /// foreground; GN uses "#FF13110C" for that foreground.
    /// </summary>
    public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF499AB4");
    public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF499AB4");
}

/// <summary>
/// Same radii as GN. The single-argument form gives 4; each four-argument form sets 4 at two
/// positions and 0 at the other two, the non-zero pair moving one position along for Top, Right and
/// Bottom, with Left using the first and last.
/// </summary>
public static class BrandCyveZoCornerRadii
{
    public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius
        = new CyveZoCornerRadius(4);
    public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius
        = new CyveZoCornerRadius(4, 0, 0, 4);
    public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius
        = new CyveZoCornerRadius(4, 4, 0, 0);
    public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius
        = new CyveZoCornerRadius(0, 4, 4, 0);
    public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius
        = new CyveZoCornerRadius(0, 0, 4, 4);
}

/// <summary>
/// These border widths are the same as DRANOZA's.
/// </summary>
public static class BrandCyveZoThicknesses
{
    public static readonly CyveZoThickness SmallBorderCyveZoThickness
        = new CyveZoThickness(1);
    public static readonly CyveZoThickness LargeBorderCyveZoThickness
        = new CyveZoThickness(2);
}

/// <summary>
/// Font strings are used as they stand. This label uses the same font strings as DRANOZA.
/// </summary>
public static class BrandStringFonts
{
    /// <summary>
    /// Holds the assembly that contains this class; BrandStringImages.Assembly resolves to the same
    /// one, as both classes are declared in this file.
    /// </summary>
    public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
    /// <summary>
    /// Each string is an interpolated literal without placeholders, so it equals its plain text.
    /// RegularFontString holds the string ending in "Light", while MediumFontString and
    /// LightFontString hold the same string.
    /// </summary>
    public static readonly string RegularFontString = $"#GN Elliot Light";
    public static readonly string MediumFontString = $"#GN Elliot";
    public static readonly string LightFontString = $"#GN Elliot";
}

public static class BrandStringImages
{
    public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
    /// <summary>
    /// The image brand string, "Bellera" where GN holds "GN"; GetBrandColor never reads it.
    /// </summary>
    public static readonly string Brand = "Bellera";
}
