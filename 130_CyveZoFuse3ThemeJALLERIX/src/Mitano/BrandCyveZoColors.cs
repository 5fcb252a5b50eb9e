namespace CyveZo.Fuse3.Theme.JALLERIX.Mitano
{
    /// <summary>
    /// This class holds the Mitano colour set. Each field is a readonly value built once from a
    /// hex string in the #AARRGGBB form the summaries use. The first byte is opacity: FF is fully
    /// opaque, and E6 is 230 of 255, about 90 percent, which the Other overlay colours use. No
    /// field refers to another, so the order of declaration has no effect on the values. The
    /// Fenvora and TorviNor classes use the same field names, and keeping the three sets in step
    /// means adding or renaming a field in all of them. Several states share one value on purpose
    /// here. Primary background Pressed and Checked are both 9896B0, and Secondary background
    /// Pressed and Checked are both 15203B. Changing one of a pair makes those two states look
    /// different. The Navigation summaries give no hex value, so the string in each initializer is
    /// the only record of the colour.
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
        ///   FF22335F : Tertiary Text
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF22335F");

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
        ///   FFF2F2F2 : Primary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF2F2F2");

        /// <summary>
        ///   FF9896B0 : Primary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF9896B0");

        /// <summary>
        ///   FF9896B0 : Primary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF9896B0");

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
        ///   FF22335F : Primary Control Check Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF22335F");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Border
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF22335F : Secondary ControlBackground
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF22335F");

        /// <summary>
        ///   FF1C294D : Secondary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF1C294D");

        /// <summary>
        ///   FF15203B : Secondary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF15203B");

        /// <summary>
        ///   FF15203B : Secondary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF15203B");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground - Hover
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground - Pressed
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Secondary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor SecondaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FF15203B : Secondary ControlBorder
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF15203B");

        /// <summary>
        ///   FF9896B0 : Tertiary ControlBackground
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF9896B0");

        /// <summary>
        ///   FFFFFFFF : Tertiary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Tertiary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFFFFFFF : Tertiary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FFFFFFFF");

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
        ///   FF9896B0 : Tertiary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF9896B0");

        /// <summary>
        ///   FF9896B0 : Tertiary ControlBorder
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF9896B0");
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
        ///   FF22335F : Primary List Foreground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF22335F");

        /// <summary>
        ///   FF1C294D : Primary List Foreground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF1C294D");

        /// <summary>
        ///   FF22335F : Primary List Foreground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF22335F");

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
        ///   FFDBDBDB : Cell Background - Hover
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorHover = new CyveZoColor("#FFDBDBDB");

        /// <summary>
        ///   FFDBDBDB : Cell Background - Checked
        /// </summary>
        public static readonly CyveZoColor CellBackgroundCyveZoColorChecked = new CyveZoColor("#FFDBDBDB");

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
        ///   E6000000 : OtherBackground
        /// </summary>
        public static readonly CyveZoColor OtherBackgroundCyveZoColor = new CyveZoColor("#E6000000");

        /// <summary>
        ///   FFFFFFFF : OtherForeground
        /// </summary>
        public static readonly CyveZoColor OtherForegroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   E6000000 : OtherBorder
        /// </summary>
        public static readonly CyveZoColor OtherBorderCyveZoColor = new CyveZoColor("#E6000000");

        #endregion
        #region Navigation - V4BrandColors
        /// <summary>
        /// Primary NavigationBackground checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF22335F");

        /// <summary>
        /// Primary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        /// Primary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF22335F");

        /// <summary>
        /// Tertiary NavigationBackground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF22335F");

        /// <summary>
        /// Tertiary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        /// Tertiary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF22335F");
        #endregion
    }
}
