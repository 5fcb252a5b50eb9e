/*
 * Supplies the GARRADEX palette as static readonly colours built once from hex strings, with the
 * same groups, order and field names as the DorriDor class. Its neutral strings follow the CyveZo
 * set instead: #FF000000 for text and #FF212527 for dark backgrounds and borders. The accent roles
 * that CyveZo fills with #FFAC162C, #FF8C1523 and #FF811021 hold #FF56256B, #FF4B1E5E and
 * #FF421C50 here, field for field, so a shade change touches the same positions as in that class.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.GARRADEX
{
	/// <summary>
	/// Colour set for this brand. It has no PrimaryButton fields, the same as the DorriDor set.
	/// </summary>
	public static class BrandCyveZoColors
	{
		/// <summary>
		/// Disabled greys are the same values as in DorriDor; only the accent colour differs.
		/// </summary>
		public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
		/// <summary>
		/// DisabledDisabled holds #FFB2B7BB, the same string as the check and cell-header grey
		/// fields below.
		/// </summary>
		public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
		public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// Primary text here is #FF000000, as in the CyveZo set, and the same string serves every
		/// control, list and cell foreground on a light background.
		/// </summary>
		public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
		/// <summary>
		/// #FF56256B is repeated in PrimaryControlCheckChecked, SecondaryControlBackground and the
		/// list's Hover and Checked foregrounds, so changing it means editing each of those fields.
		/// </summary>
		public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF56256B");
		public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
		/// <summary>
		/// Pressed and Checked share the border string #FF212527, and the foreground fields switch
		/// to #FFFFFFFF in exactly those two states.
		/// </summary>
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF56256B");
		public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// Secondary control states step through #FF56256B, #FF4B1E5E and #FF421C50 for base, Hover
		/// and Pressed. Checked and the border repeat the Pressed string, and the foreground never
		/// changes.
		/// </summary>
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF56256B");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF4B1E5E");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF421C50");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF421C50");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF421C50");
		/// <summary>
		/// The tertiary group swaps background and foreground between the rest state and the three
		/// active states.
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
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF56256B");
		/// <summary>
		/// List Pressed uses #FF4B1E5E, the secondary control's Hover string, while Hover and
		/// Checked use the base #FF56256B.
		/// </summary>
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF4B1E5E");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF56256B");
		public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
		public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
		/// <summary>
		/// The cell-header and cell groups hold the same strings as the CyveZo class: #FFB2B7BB and
		/// #FFDBDBDB greys with #FF000000 text.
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
		public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
		public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
		/// <summary>
		/// Navigation uses #FF562872, a string distinct from #FF56256B that appears only in these
		/// fields, with a #FFFFFFFF foreground. The primary and tertiary navigation groups are
		/// identical.
		/// </summary>
		public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF562872");
		public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF562872");
		public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF562872");
		public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF562872");
	}
}
