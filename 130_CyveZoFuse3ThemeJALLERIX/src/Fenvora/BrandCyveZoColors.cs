namespace CyveZo.Fuse3.Theme.JALLERIX.Fenvora
{
    /// <summary>
    /// This class holds the Fenvora colour set, in the same #AARRGGBB form and with the same field
    /// names as the other brands. Some cell and overlay colours are partly transparent. Cell hover
    /// at 80 is 128 of 255, about 50 percent opaque. Cell checked and Other at E4 are 228 of 255,
    /// about 89 percent. What shows through them depends on what lies underneath. The Secondary and
    /// Tertiary hover backgrounds are FFEA00, and the Secondary hover foreground switches to 000000
    /// to go with it, so change those values together. The Navigation checked colours use FFE900
    /// and 13110C, which differ slightly from the FFEA00 and 000000 used elsewhere. The summaries
    /// give no hex for Navigation, so the initializer string is the only record of those colours.
    /// </summary>
    public static class BrandCyveZoColors
    {
        #region Disabled - BrandColors
        /// <summary>
        ///   FF888888 : Disabled
        /// </summary>
        public static readonly CyveZoColor DisabledCyveZoColor = new CyveZoColor("#FF888888");

        /// <summary>
        ///   FF424242 : Disabled Pressed
        /// </summary>
        public static readonly CyveZoColor DisabledPressedCyveZoColor = new CyveZoColor("#FF424242");

        /// <summary>
        ///   FFB2B7BB : Disabled Disabled
        /// </summary>
        public static readonly CyveZoColor DisabledDisabledCyveZoColor = new CyveZoColor("#FFB2B7BB");
        #endregion
        #region Text - BrandColors
        /// <summary>
        ///   FF000000 : Primary Text
        /// </summary>
        public static readonly CyveZoColor PrimaryTextCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFFFFFFF : Secondary Text
        /// </summary>
        public static readonly CyveZoColor SecondaryTextCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF414042 : Tertiary Text
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF414042");

        /// <summary>
        ///   FFF2F2F2 : Quaternary Text
        /// </summary>
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF2F2F2");
        #endregion
        #region Button - BrandColors
        /// <summary>
        ///   FFFFFFFF : Primary ControlBackground
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFDBDBDB : Primary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");

        /// <summary>
        ///   FF212527 : Primary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF212527");

        /// <summary>
        ///   FF212527 : Primary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF212527");

        /// <summary>
        ///   FF000000 : Primary ControlForeground
        /// </summary>
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Primary ControlForeground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFFFFFFF : Primary ControlForeground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Primary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF212527 : Primary ControlBorder
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF414042 : Primary Control Check Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF414042");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Border
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF414042 : Secondary ControlBackground
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF414042");

        /// <summary>
        ///   FFFFEA00 : Secondary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFEA00");

        /// <summary>
        ///   FF000000 : Secondary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Secondary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF000000 : Secondary ControlForeground - Hover
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground - Pressed
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF000000 : Secondary ControlBorder
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF212527 : Tertiary ControlBackground
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF212527");

        /// <summary>
        ///   FFFFEA00 : Tertiary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFEA00");

        /// <summary>
        ///   FFFFEA00 : Tertiary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFFFEA00");

        /// <summary>
        ///   FFFFEA00 : Tertiary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFEA00");

        /// <summary>
        ///   FFFFFFFF : Tertiary ControlForeground
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF000000 : Tertiary ControlForeground - Hover
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Tertiary ControlForeground - Pressed
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Tertiary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF212527 : Tertiary ControlBorder
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF212527");
        #endregion
        #region List - BrandColors
        /// <summary>
        ///   FFFFFFFF : Primary ListBackground
        /// </summary>
        public static readonly CyveZoColor PrimaryListBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF000000 : Primary ListForeground
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFC8B300 : Primary List Foreground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FFC8B300");

        /// <summary>
        ///   FFFFEA00 : Primary List Foreground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FFFFEA00");

        /// <summary>
        ///   FF414042 : Primary List Foreground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF414042");

        /// <summary>
        ///   FF212527 : Primary ListBorder
        /// </summary>
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF212527");

        /// <summary>
        ///   FFF2F2F2 : Primary Listitem Border
        /// </summary>
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF2F2F2");

        /// <summary>
        ///   FF000000 : Secondary ListForeground
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF000000");
        #endregion
        #region Grid/Table - BrandColors
        /// <summary>
        ///   FFFFFFFF : Cell Header Background
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFB2B7BB : Cell Header Background - Hover
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorHover = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FFB2B7BB : Cell Header Background - Checked
        /// </summary>
        public static readonly CyveZoColor CellHeaderBackgroundCyveZoColorChecked = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF000000 : Cell Header Foreground
        /// </summary>
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Cell Header Foreground - Hover
        /// </summary>
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorHover = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Cell Header Foreground - Checked
        /// </summary>
        public static readonly CyveZoColor CellHeaderForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFB2B7BB : Cell Header Border
        /// </summary>
        public static readonly CyveZoColor CellHeaderBorderCyveZoColor = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FFFFFFFF : Cell Background
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   80FFEA00 : Cell Background - Hover
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#80FFEA00");

        /// <summary>
        ///   E4FFEA00 : Cell Background - Checked
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#E4FFEA00");

        /// <summary>
        ///   FF000000 : Cell Foreground
        /// </summary>
        public static readonly CyveZoColor CellForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Cell Foreground - Hover
        /// </summary>
        public static readonly CyveZoColor CellForegroundCyveZoColorHover = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FF000000 : Cell Foreground - Checked
        /// </summary>
        public static readonly CyveZoColor CellForegroundCyveZoColorChecked = new CyveZoColor("#FF000000");

        /// <summary>
        ///   FFDBDBDB : Cell Border
        /// </summary>
        public static readonly CyveZoColor CellBorderCyveZoColor = new CyveZoColor("#FFDBDBDB");
        #endregion
        #region Other - V4BrandColors
        /// <summary>
        ///   E4FFEA00 : OtherBackground
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E4FFEA00");

        /// <summary>
        ///   FF000000 : OtherForeground
        /// </summary>
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FF000000");

        /// <summary>
        ///   E4FFEA00 : OtherBorder
        /// </summary>
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E4FFEA00");

        #endregion
        #region Navigation - V4BrandColors
        /// <summary>
        /// Primary NavigationBackground checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFFFE900");

        /// <summary>
        /// Primary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");

        /// <summary>
        /// Primary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFFFE900");

        /// <summary>
        /// Tertiary NavigationBackground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FFFFE900");

        /// <summary>
        /// Tertiary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FF13110C");

        /// <summary>
        /// Tertiary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FFFFE900");
        #endregion
    }
}
