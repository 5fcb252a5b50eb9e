/*
 * Holds one brand's fixed colour palette as static readonly fields, each built once from an
 * eight-digit hex string during type initialization. Fields come in groups for text, controls,
 * lists, cells, buttons and navigation, and most groups give a base value plus Hover, Pressed and
 * Checked variants. Many fields repeat the same few strings, so changing one shade means editing
 * every field that holds it. The same-named classes in the DorriDor and GARRADEX namespaces use
 * these field names apart from the PrimaryButton group.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.CyveZo
{
	public static class BrandCyveZoColors
	{
		/// <summary>
		/// These three disabled shades are unique to this brand; the DorriDor and GARRADEX classes
		/// share a different trio.
		/// </summary>
		public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF6C757D");
		public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF495057");
		public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FF343A40");
		/// <summary>
		/// #FF000000 and #FFFFFFFF recur below as the foreground pair in every control, list, cell
		/// and button group.
		/// </summary>
		public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
		/// <summary>
		/// This string also appears in PrimaryControlCheckChecked, SecondaryControlBackground, the
		/// PrimaryList Hover and Checked foregrounds and the PrimaryButton base, Checked and border
		/// fields, so a recolour must touch all of them.
		/// </summary>
		public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
		/// <summary>
		/// Pressed and Checked share #FF212527, the same string as the border, and the foreground
		/// fields below switch to #FFFFFFFF in exactly those two states.
		/// </summary>
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
		/// <summary>
		/// The four Check fields lack the CyveZoColor suffix the other names carry. Hover, Pressed
		/// and Border share #FFB2B7BB, and only Checked takes #FFAC162C.
		/// </summary>
		public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// Secondary control states step through #FFAC162C, #FF8C1523 and #FF811021 for base, Hover
		/// and Pressed. Checked and the border repeat the Pressed string, while the foreground
		/// stays #FFFFFFFF in every state.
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
		/// The tertiary group swaps the primary pattern: #FF212527 background with #FFFFFFFF text
		/// at rest, then #FFFFFFFF background with #FF000000 text for Hover, Pressed and Checked.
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
		/// <summary>
		/// Lists get a single background, so states show only in the foreground. Hover and Checked
		/// reuse the secondary control's base string, and Pressed reuses its Hover string.
		/// </summary>
		public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF8C1523");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
		/// <summary>
		/// Item separators use #FFF2F2F2, the same string as QuaternaryText and the primary
		/// control's Hover background.
		/// </summary>
		public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
		/// <summary>
		/// Cell headers have Hover and Checked variants but no Pressed one. Both variants use the
		/// border string #FFB2B7BB, and the foreground stays #FF000000 throughout.
		/// </summary>
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// Body cells follow the header pattern, with #FFDBDBDB for Hover, Checked and the border.
		/// </summary>
		public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
		public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
		public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");
		/// <summary>
		/// The Other group holds the only strings here whose first pair is E6 rather than FF.
		/// Background and border are identical, and the foreground is #FFFFFFFF.
		/// </summary>
		public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
		public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
		/// <summary>
		/// Only this brand's colour class defines the PrimaryButton group, so code naming these
		/// fields compiles only against this namespace. Background and border move together per
		/// state, and Checked returns to the base string instead of repeating Pressed as the
		/// secondary control does.
		/// </summary>
		public static readonly CyveZoColor PrimaryButtonBackgroundCyveZoColor = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryButtonBackgroundCyveZoColorHover = new CyveZoColor("#FF8C1523");
		public static readonly CyveZoColor PrimaryButtonBackgroundCyveZoColorPressed = new CyveZoColor("#FF811021");
		public static readonly CyveZoColor PrimaryButtonBackgroundCyveZoColorChecked = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryButtonForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryButtonForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryButtonForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryButtonForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryButtonBorderCyveZoColor = new CyveZoColor("#FFAC162C");
		public static readonly CyveZoColor PrimaryButtonBorderCyveZoColorHover = new CyveZoColor("#FF8C1523");
		public static readonly CyveZoColor PrimaryButtonBorderCyveZoColorPressed = new CyveZoColor("#FF811021");
		public static readonly CyveZoColor PrimaryButtonBorderCyveZoColorChecked = new CyveZoColor("#FFAC162C");
		/// <summary>
		/// Navigation has Checked values only. #FFAE1122 appears nowhere else in this class, and
		/// the primary and tertiary navigation groups hold identical strings.
		/// </summary>
		public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
		public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
		public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
		public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
	}
}
