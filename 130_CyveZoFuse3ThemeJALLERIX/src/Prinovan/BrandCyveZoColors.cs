/*
 * Defines the Prinovan palette as static readonly CyveZoColor fields, each built once from its
 * ARGB string when the class is first initialized and then shared by every reader. Fields come in
 * families per element, with a base value and Hover, Pressed and Checked variants where the
 * element has them. Several values recur across families, so a shade such as #FF4F0D7D or
 * #FFB2B7BB has to be edited in every field that holds it. Nothing here computes or links values,
 * and each field is an independent literal.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan
{
    /// <summary>
    /// Palette for the Prinovan brand. Every value is an 8-digit ARGB hex string, where the first
    /// byte is alpha, so "#FF..." is fully opaque. The three brand classes share the same member
    /// names, so a member added or renamed here has to be mirrored in Telriria and TelririaNB.
    /// </summary>
    public static class BrandCyveZoColors
    {
        /// <summary>
        /// The three disabled shades stand alone. The #FFB2B7BB in the third one reappears in the
        /// check-box and cell-header fields, but as separate literals.
        /// </summary>
        public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
        public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
        public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");

        public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Tertiary text equals the brand accent #FF4F0D7D, which the checked check mark, the
        /// secondary control, list hover and checked text, and both navigation families also use.
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");

        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Hover matches QuaternaryTextCyveZoColor, #FFF2F2F2. Pressed and checked reuse the border
        /// shade #FF212527, which is why the foreground below switches from black to white in those
        /// two states.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
        /// <summary>
        /// Hover, pressed and the check border share #FFB2B7BB, so only the checked state shows the
        /// accent.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        /// The accent darkens in two steps: #FF4F0D7D at rest, #FF312C64 on hover, and #FF262762
        /// when pressed or checked. The border stays at the darkest step, and the foreground is
        /// white in all four states.
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF312C64");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF262762");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF262762");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF262762");

        /// <summary>
        /// This family is the primary control inverted. It is dark #FF212527 with white text at
        /// rest, and white with black text on hover, pressed and checked. The border keeps the rest
        /// shade, so the outline stays visible on white.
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
        /// List text uses the accent for hover and checked. Pressed borrows #FF312C64, the
        /// secondary control's hover shade.
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF312C64");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");

        /// <summary>
        /// The secondary list has only a foreground, and it is the same #FF000000 as the primary
        /// list's resting text.
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");

        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Header hover and checked share #FFB2B7BB with the header border, so in those states the
        /// border merges with the fill. The text stays black throughout.
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");

        public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// Cells follow the header pattern with the lighter #FFDBDBDB, which is again identical to
        /// the border.
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");
        public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");

        /// <summary>
        /// Alpha E6 is 230 of 255, about 90 percent, so this background and border let content
        /// behind show slightly. The white foreground is fully opaque.
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");

        /// <summary>
        /// Navigation defines only checked colors, and the primary and tertiary families are
        /// identical: accent background and border with white text.
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF4F0D7D");

        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF4F0D7D");
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF4F0D7D");
    }
}
