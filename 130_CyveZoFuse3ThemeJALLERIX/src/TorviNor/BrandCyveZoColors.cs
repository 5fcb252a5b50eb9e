namespace CyveZo.Fuse3.Theme.JALLERIX.TorviNor
{
    /// <summary>
    /// This class holds the TorviNor colour set, in the same #AARRGGBB form and with the same field
    /// names as the other brands. Most accents use 3269FF. The Secondary background hover, pressed
    /// and checked states, the Secondary border and the Tertiary foreground states all use 094BFF.
    /// The List foreground hover, pressed and checked states all share 49AFE8, so those three
    /// states look the same. Other background and border are E6, which is 230 of 255, about 90
    /// percent opaque. Quaternary text and the list item border are F0F0F0 here, where Mitano and
    /// Fenvora use F2F2F2. The Navigation summaries give no hex value, so the initializer string
    /// is the only record of each colour.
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
        ///   FF3269FF : Tertiary Text
        /// </summary>
        public static readonly CyveZoColor TertiaryTextCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FFF0F0F0 : Quaternary Text
        /// </summary>
        public static readonly CyveZoColor QuaternaryTextCyveZoColor = new CyveZoColor("#FFF0F0F0");
        #endregion
        #region Button - BrandColors
        /// <summary>
        ///   FFFFFFFF : Primary ControlBackground
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        ///   FFF0F0F0 : Primary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FFF0F0F0");

        /// <summary>
        ///   FF3269FF : Primary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FF3269FF : Primary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF3269FF");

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
        ///   FF3269FF : Primary ControlBorder
        /// </summary>
        public static readonly CyveZoColor PrimaryControlBorderCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckHover = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckPressed = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF3269FF : Primary Control Check Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckChecked = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FFB2B7BB : Primary Control Check Border
        /// </summary>
        public static readonly CyveZoColor PrimaryControlCheckBorder = new CyveZoColor("#FFB2B7BB");

        /// <summary>
        ///   FF3269FF : Secondary ControlBackground
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FF094BFF : Secondary ControlBackground - Hover
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorHover = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF094BFF : Secondary ControlBackground - Pressed
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorPressed = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF094BFF : Secondary ControlBackground - Checked
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBackgroundCyveZoColorChecked = new CyveZoColor("#FF094BFF");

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
        ///   FF094BFF : Secondary ControlBorder
        /// </summary>
        public static readonly CyveZoColor SecondaryControlBorderCyveZoColor = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF3269FF : Tertiary ControlBackground
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBackgroundCyveZoColor = new CyveZoColor("#FF3269FF");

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
        ///   FF094BFF : Tertiary ControlForeground - Hover
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorHover = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF094BFF : Tertiary ControlForeground - Pressed
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorPressed = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF094BFF : Tertiary ControlForeground - Checked
        /// </summary>
        public static readonly CyveZoColor TertiaryControlForegroundCyveZoColorChecked = new CyveZoColor("#FF094BFF");

        /// <summary>
        ///   FF3269FF : Tertiary ControlBorder
        /// </summary>
        public static readonly CyveZoColor TertiaryControlBorderCyveZoColor = new CyveZoColor("#FF3269FF");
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
        ///   FF49AFE8 : Primary List Foreground - Hover
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorHover = new CyveZoColor("#FF49AFE8");

        /// <summary>
        ///   FF49AFE8 : Primary List Foreground - Pressed
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorPressed = new CyveZoColor("#FF49AFE8");

        /// <summary>
        ///   FF49AFE8 : Primary List Foreground - Checked
        /// </summary>
        public static readonly CyveZoColor PrimaryListForegroundCyveZoColorChecked = new CyveZoColor("#FF49AFE8");

        /// <summary>
        ///   FF3269FF : Primary ListBorder
        /// </summary>
        public static readonly CyveZoColor PrimaryListBorderCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        ///   FFF0F0F0 : Primary Listitem Border
        /// </summary>
        public static readonly CyveZoColor PrimaryListItemBorderCyveZoColor = new CyveZoColor("#FFF0F0F0");

        /// <summary>
        ///   FF3269FF : Secondary ListForeground
        /// </summary>
        public static readonly CyveZoColor SecondaryListForegroundCyveZoColor = new CyveZoColor("#FF3269FF");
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
        public static readonly CyveZoColor PrimaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        /// Primary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        /// Primary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor PrimaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        /// Tertiary NavigationBackground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBackgroundCheckedCyveZoColor = new CyveZoColor("#FF3269FF");

        /// <summary>
        /// Tertiary NavigationForeground checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationForegroundCheckedCyveZoColor = new CyveZoColor("#FFFFFFFF");

        /// <summary>
        /// Tertiary NavigationBorder checked
        /// </summary>
        public static readonly CyveZoColor TertiaryNavigationBorderCheckedCyveZoColor = new CyveZoColor("#FF3269FF");
        #endregion
    }
}
