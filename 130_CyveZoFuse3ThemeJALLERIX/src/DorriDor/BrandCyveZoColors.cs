/*
 * Defines the DorriDor palette with the same groups, order and field names as the CyveZo class,
 * minus the PrimaryButton group. Each field is a static readonly colour built once from a hex
 * string at type initialization. Where the CyveZo set uses #FF000000 for text and #FF212527 for
 * dark backgrounds and borders, this set uses #FF222222 for both, so one string carries two roles.
 * The accent roles go to #FF63BAA9 and #FF385A68, and navigation gets its own pair of strings.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
{
	public static class BrandCyveZoColors
	{
		/// <summary>
		/// This disabled trio matches the GARRADEX class exactly. DisabledDisabled also equals the
		/// check and cell-header grey #FFB2B7BB.
		/// </summary>
		public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
		public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
		public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// #FF222222 stands in for black here and in every control, list and cell foreground below,
		/// as well as in the dark pressed backgrounds and borders.
		/// </summary>
		public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
		/// <summary>
		/// #FF63BAA9 recurs in PrimaryControlCheckChecked, the secondary control's Hover background
		/// and the list's Hover and Checked foregrounds.
		/// </summary>
		public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF63BAA9");
		public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF63BAA9");
		public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
		/// <summary>
		/// Hover here takes #FF63BAA9. Pressed, Checked and the border all fall back to #FF222222
		/// rather than a further accent shade.
		/// </summary>
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF385A68");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF63BAA9");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF222222");
		/// <summary>
		/// Tertiary controls swap colours between rest and active states: #FF222222 background with
		/// #FFFFFFFF text at rest, then #FFFFFFFF background with #FF222222 text for Hover, Pressed
		/// and Checked.
		/// </summary>
		public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF63BAA9");
		/// <summary>
		/// List Pressed reuses #FF385A68, the secondary control's base background, while Hover and
		/// Checked use #FF63BAA9.
		/// </summary>
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF385A68");
		public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF63BAA9");
		public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");
		public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF222222");
		/// <summary>
		/// The cell-header and cell groups keep the same grey strings as the other brands and
		/// change only the foreground to #FF222222.
		/// </summary>
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");
		public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
		public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
		public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF222222");
		public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");
		/// <summary>
		/// Other keeps the same three strings as in the other two brand colour classes.
		/// </summary>
		public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
		public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
		public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
		/// <summary>
		/// The navigation foreground is #FF13110C, a string used nowhere else, instead of
		/// #FFFFFFFF. Background and border share #FF78B8A9, which differs from #FF63BAA9.
		/// </summary>
		public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF78B8A9");
		public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
		public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF78B8A9");
		public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF78B8A9");
		public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
		public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF78B8A9");
	}
}
