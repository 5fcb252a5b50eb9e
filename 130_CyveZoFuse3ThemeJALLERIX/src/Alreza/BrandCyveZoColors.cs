/*
 * Defines the Alreza palette as static read-only CyveZoColor fields, each built once by the
 * class's static initializer from an eight-digit hex string. Most fields form groups by surface:
 * text, three control styles, lists, cell headers, cells, overlay and navigation. Within a group,
 * a base value usually comes with Hover, Pressed and Checked variants. A few strings repeat across
 * groups: #FFAC162C serves as the accent, #FF212527 as the dark neutral, and #FFB2B7BB, #FFDBDBDB
 * and #FFF2F2F2 as light greys. Changing one shade therefore means editing every field that
 * repeats its string, because no field is derived from another.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Colour palette for the Alreza edition. Strings are eight hex digits, alpha first, so "#FF" is
/// fully opaque and "#E6" is 230 of 255, about 90 percent opaque. The member set matches the other
/// brand editions name for name, so a renamed or removed member must change in every edition too.
/// </summary>
public static class BrandCyveZoColors
{
    /// <summary>
    /// The three Disabled values have no state variants. DisabledDisabledCyveZoColor uses
    /// #FFB2B7BB, the same string as the check borders and the cell header hover, so all of them
    /// share one grey.
    /// </summary>
    public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
    public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
    public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// Primary and secondary text are black and white. Foregrounds below switch between these two
    /// whenever their background moves between white and #FF212527 or the accent. TertiaryText
    /// takes the accent string #FFAC162C.
    /// </summary>
    public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
    public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FFAC162C");
    /// <summary>
    /// #FFF2F2F2 is also the primary control hover background and the list item border.
    /// </summary>
    public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
    /// <summary>
    /// Edit background and foreground together here. At rest and on hover, the text is black on
    /// white or #FFF2F2F2. Pressed and Checked switch to white text on #FF212527. Changing only one
    /// side can leave black on #FF212527.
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
    /// <summary>
    /// The unchecked check states and the check border all use #FFB2B7BB. Only Checked takes the
    /// accent.
    /// </summary>
    public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
    public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
    /// <summary>
    /// The secondary control darkens the accent in steps: #FFAC162C at rest, #FF8C1523 on hover,
    /// and #FF811021 when pressed or checked. The border stays at the pressed shade. Text is white
    /// in all four states.
    /// </summary>
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF8C1523");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF811021");
    public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF811021");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF811021");
    /// <summary>
    /// The tertiary control mirrors the primary one: white text on #FF212527 at rest, then black
    /// text on white for Hover, Pressed and Checked. Its border has no state variants and stays
    /// #FF212527.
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
    /// Only the list foreground changes with state: the accent on hover and checked, and #FF8C1523
    /// when pressed, the same string as the secondary control hover. The list background has no
    /// variants.
    /// </summary>
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF8C1523");
    public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
    public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
    public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
    /// <summary>
    /// Header and cell rows follow one scheme with different greys. Headers use #FFB2B7BB for
    /// hover, checked and border, and cells use #FFDBDBDB for the same three, so a hovered cell's
    /// fill matches its border. Text stays black in every state.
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
    /// Background and border carry alpha E6 rather than FF, so what lies beneath shows through,
    /// while the text on top is opaque white.
    /// </summary>
    public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
    public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
    /// <summary>
    /// Primary and tertiary navigation define only a Checked look, and the two are identical:
    /// accent fill and border with white text.
    /// </summary>
    public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAC162C");
    public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
    public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAC162C");
}
