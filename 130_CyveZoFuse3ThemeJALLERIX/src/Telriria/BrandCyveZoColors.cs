/*
 * Defines the Telriria palette as static readonly CyveZoColor fields, each initialized once from
 * an ARGB literal. The accent family runs #FFC5003E at rest, #FFA50035 on hover and #FF9A0033 when
 * pressed or checked. Every other field matches its Prinovan counterpart value for value. Because
 * each field is its own literal, recoloring the brand means editing each accent occurrence
 * separately, since no shared source exists. Field order and grouping follow the Prinovan palette,
 * so the two files compare line for line.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Telriria
{
    /// <summary>
    /// Palette for the Telriria brand. It has the same member set and ARGB format as the other
    /// brands, and only the accent family differs.
    /// </summary>
    public static class BrandCyveZoColors
    {
        /// <summary>
        /// The disabled shades are shared by all three brands. The pressed value #FF424242 is
        /// darker than the #FF888888 base.
        /// </summary>
        public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
        public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
        public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        /// Primary text is opaque black and secondary text is opaque white. These match the
        /// foregrounds used on the light and dark control fills.
        /// </summary>
        public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// This is the Telriria accent. It is repeated in the check mark, the secondary control,
        /// list hover and checked foreground, and navigation, so all of these change together.
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FFC5003E");
        /// <summary>
        /// Quaternary text, #FFF2F2F2, has the same value as the primary control hover background
        /// and the list item border.
        /// </summary>
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");

        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
        /// <summary>
        /// Pressed and checked backgrounds jump from near-white to #FF212527, the border shade. The
        /// foregrounds below flip to white to keep contrast.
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
        /// <summary>
        /// Only the checked mark takes the accent. Hover, pressed and border stay at the neutral
        /// #FFB2B7BB.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FFC5003E");
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FFC5003E");
        /// <summary>
        /// Hover #FFA50035 and pressed #FF9A0033 are darker steps of the #FFC5003E accent. The
        /// border is fixed at the pressed step in every state.
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFA50035");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF9A0033");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF9A0033");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF9A0033");

        /// <summary>
        /// The rest state is dark with white text. The other three states turn the fill white and
        /// the text black, and the #FF212527 border is the one constant.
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
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFC5003E");
        /// <summary>
        /// Pressed list text reuses the secondary control hover step, #FFA50035, so these two
        /// fields have to change together.
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FFA50035");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FFC5003E");
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");

        /// <summary>
        /// The secondary list foreground is opaque black, identical to
        /// PrimaryListForegroundCyveZoColor at rest.
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        /// The header and cell families keep text black in every state. They differ only in the
        /// shade for hover and checked: #FFB2B7BB for headers and #FFDBDBDB for cells, each also
        /// used as that family's border.
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        /// Cell hover and checked share #FFDBDBDB with the cell border, so a highlighted cell shows
        /// no separate outline.
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");

        /// <summary>
        /// Alpha E6 gives 230 of 255 opacity for the background and border, so content underneath
        /// stays faintly visible. The foreground is fully opaque white.
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");

        /// <summary>
        /// Both navigation families supply only a checked state, with background and border equal
        /// to the accent and white text. There is no secondary navigation family.
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFC5003E");
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFC5003E");

        /// <summary>
        /// Tertiary navigation has exactly the same values as primary navigation.
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFC5003E");
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFC5003E");
    }
}
