/*
 * Defines the TelririaNB palette as static readonly CyveZoColor fields, each created once from an
 * ARGB literal during static initialization. Controls, lists and check marks use the accent
 * #FFAC162C, with the darker steps #FF8C1523 for hover and #FF811021 for pressed or checked. All
 * six navigation fields use #FFAE1122, a value found nowhere else here, so recoloring the controls
 * leaves navigation untouched, and the reverse. Neutral, text, cell and overlay values are the
 * same as in the other palettes.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// Palette for TelririaNB. The member set is the same as the other brands. Its navigation
    /// accent is a separate value from the control accent.
    /// </summary>
    public static class BrandCyveZoColors
    {
        /// <summary>
        /// These are the base, pressed and disabled-disabled shades for inactive elements. None of
        /// them depends on the brand accent.
        /// </summary>
        public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
        public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
        public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");

        public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Tertiary text carries the control accent #FFAC162C, not the navigation value #FFAE1122.
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FFAC162C");
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");

        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Hover turns the white fill to #FFF2F2F2. Pressed and checked use the dark #FF212527, the
        /// same as the border, which is why the foreground turns white in those states.
        /// </summary>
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
        /// The check mark is the neutral #FFB2B7BB for hover, pressed and border, and takes the
        /// accent only when checked.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FFAC162C");
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        /// The fill is the accent at rest, #FF8C1523 on hover, and #FF811021 when pressed or
        /// checked. The border holds the pressed step, so it blends with the pressed fill, and the
        /// text stays white.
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
        /// This is the inverse of the primary control: a dark fill with white text at rest, and a
        /// white fill with black text otherwise. The #FF212527 border stays the same in every
        /// state.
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
        /// Hover and checked list text use the accent, and pressed uses #FF8C1523, the secondary
        /// control's hover step.
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFAC162C");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF8C1523");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FFAC162C");
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
        /// <summary>
        /// The item border is a light #FFF2F2F2, while the list border is a dark #FF212527, so item
        /// dividers are fainter than the outer edge.
        /// </summary>
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");

        /// <summary>
        /// The secondary list supplies only a foreground, the same opaque black as primary list
        /// text at rest.
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");

        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Header hover and checked share #FFB2B7BB with the header border, so the edge disappears
        /// into the fill in those states.
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");

        public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Cells repeat the header scheme with the paler #FFDBDBDB, which is used for hover,
        /// checked and the border.
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");

        /// <summary>
        /// An alpha of E6 is 230 of 255, which leaves this background and border slightly
        /// see-through under the opaque white text.
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");

        /// <summary>
        /// The checked navigation background and border use #FFAE1122, and the text is white.
        /// Primary and tertiary navigation hold identical values.
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAE1122");

        /// <summary>
        /// These have the same values as primary navigation, but as separate fields either one can
        /// change without the other.
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFAE1122");
    }
}
