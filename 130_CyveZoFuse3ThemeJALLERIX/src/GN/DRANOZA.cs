/*
 * Holds the GN theme group, the fallback for any Brand value without its own case:
 * ToBrandNamespace returns GN.BrandNamespace for such values and for null, and GetBrandColor reads
 * this file's BrandCyveZoColors for them. Each class here declares the same member names as its
 * Bellera counterpart, so a name that resolves in one group resolves in the other. The fallback
 * covers the brand only: an unknown field name yields a default CyveZoColor, not the GN entry. All
 * members are static readonly values created once, on first use of their class.
 */
using System.Reflection;
using CyveZo.Fuse3.Theme.JALLERIX.Extensions;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.GN
{
    /// <summary>
    /// GetBrandColor reads these public static fields by exact name. A name that exists in another
    /// label's colour class but not here yields a default colour whenever a brand without its own
    /// case asks for it.
    /// </summary>
    public static class BrandCyveZoColors
    {
        public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");
        public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");
        public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// The accent string "#FFEA7200" first appears here and recurs in the checked check,
        /// secondary and tertiary backgrounds, list border, secondary list foreground and checked
        /// navigation entries.
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFB6ADA5");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        /// <summary>
        /// "#FFB6ADA5" also serves as QuaternaryTextCyveZoColor, as the list hover, pressed and
        /// checked foregrounds and as the list item border.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFB6ADA5");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212721");
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212721");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");
        /// <summary>
        /// Hover turns the foreground white here, while Bellera keeps it black; Pressed and Checked
        /// are white in both.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212721");
        public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");
        public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");
        /// <summary>
        /// Only the checked state takes the accent; hover, pressed and border share "#FFB2B7BB"
        /// with Bellera. As there, these names lack the CyveZoColor suffix.
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");
        /// <summary>
        /// The secondary background goes from "#FFEA7200" at rest to "#FFCA6900" on hover and
        /// "#FFBF6700" on pressed; Checked and the border reuse the pressed string.
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFCA6900");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFBF6700");
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFBF6700");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FFBF6700");
        /// <summary>
        /// Tertiary backgrounds repeat the secondary rest, hover and pressed strings, then become
        /// white with a black foreground only when checked; the border is the pressed string.
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFCA6900");
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFBF6700");
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");
        public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FFBF6700");
        public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
        /// <summary>
        /// Hover, pressed and checked list foregrounds share one string, so list items in these
        /// three states look the same in foreground colour.
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFB6ADA5");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FFB6ADA5");
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FFB6ADA5");
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFB6ADA5");
        
        /// <summary>
        /// Uses the accent, where Bellera's secondary list foreground is black.
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FFEA7200");
        /// <summary>
        /// From here through OtherBorderCyveZoColor each value equals Bellera's field of the same
        /// name.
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
        /// As in Bellera, the Other background and border are the only strings here whose first two
        /// hex digits are not FF.
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFEA7200");
        /// <summary>
        /// The checked navigation foreground "#FF13110C" differs from Bellera's white; background
        /// and border use the accent.
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFEA7200");
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFEA7200");
    }

    /// <summary>
    /// Same radii as Bellera: 4 for the single-argument form, and 4 at two positions with 0 at the
    /// other two for each side-specific form.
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
    /// Small and large border widths of 1 and 2, equal to Bellera's.
    /// </summary>
    public static class BrandCyveZoThicknesses
    {
        public static readonly CyveZoThickness SmallBorderCyveZoThickness
            = new CyveZoThickness(1);
        public static readonly CyveZoThickness LargeBorderCyveZoThickness
            = new CyveZoThickness(2);
    }

    public static class BrandStringFonts
    {
        /// <summary>
        /// Holds the assembly that contains this class; BrandStringImages.Assembly resolves to the
        /// same one, since both classes are declared in this file.
        /// </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
        /// <summary>
        /// Same font strings as Bellera; the interpolated literals have no placeholders, and
        /// MediumFontString and LightFontString share one string.
        /// </summary>
        public static readonly string RegularFontString = $"#GN Elliot Light";
        public static readonly string MediumFontString = $"#GN Elliot";
        public static readonly string LightFontString = $"#GN Elliot";
    }

    public static class BrandStringImages
    {
        public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
        /// <summary>
        /// This group's image brand string, "GN"; GetBrandColor never reads it.
        /// </summary>
        public static readonly string Brand = "GN";
    }
}
