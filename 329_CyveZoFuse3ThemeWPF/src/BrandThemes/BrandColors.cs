#region namespaces

using CyveZo.Fuse3.Theme.Extensions;
using CyveZo.Fuse3.Theme.WPF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

#endregion namespaces

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes
{
    /// <summary>
    /// Class BrandColors.
    /// </summary>
    public static class BrandColors
    {
        /// <summary>
        /// Gets the disabled color.
        /// </summary>
        /// <value>The disabled color.</value>
        public static System.Windows.Media.Color DisabledColor { get; internal set; } = BrandCyveZoColors.DisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the disabled pressed.
        /// </summary>
        /// <value>The color of the disabled pressed.</value>
        public static System.Windows.Media.Color DisabledPressedColor { get; internal set; } = BrandCyveZoColors.DisabledPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the disabled disabled.
        /// </summary>
        /// <value>The color of the disabled disabled.</value>
        public static System.Windows.Media.Color DisabledDisabledColor { get; internal set; } = BrandCyveZoColors.DisabledDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary text.
        /// </summary>
        /// <value>The color of the primary text.</value>
        public static System.Windows.Media.Color PrimaryTextColor { get; internal set; } = BrandCyveZoColors.PrimaryTextCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary text.
        /// </summary>
        /// <value>The color of the secondary text.</value>
        public static System.Windows.Media.Color SecondaryTextColor { get; internal set; } = BrandCyveZoColors.SecondaryTextCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary text.
        /// </summary>
        /// <value>The color of the tertiary text.</value>
        public static System.Windows.Media.Color TertiaryTextColor { get; internal set; } = BrandCyveZoColors.TertiaryTextCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the quaternary text.
        /// </summary>
        /// <value>The color of the quaternary text.</value>
        public static System.Windows.Media.Color QuaternaryTextColor { get; internal set; } = BrandCyveZoColors.QuaternaryTextCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control background.
        /// </summary>
        /// <value>The color of the primary control background.</value>
        public static System.Windows.Media.Color PrimaryControlBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control background color hover.
        /// </summary>
        /// <value>The color of the primary control background color hover.</value>
        public static System.Windows.Media.Color PrimaryControlBackgroundColorHover { get; internal set; } = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control background color pressed.
        /// </summary>
        /// <value>The color of the primary control background color pressed.</value>
        public static System.Windows.Media.Color PrimaryControlBackgroundColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control background color checked.
        /// </summary>
        /// <value>The color of the primary control background color checked.</value>
        public static System.Windows.Media.Color PrimaryControlBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control foreground.
        /// </summary>
        /// <value>The color of the primary control foreground.</value>
        public static System.Windows.Media.Color PrimaryControlForegroundColor { get; internal set; } = BrandCyveZoColors.PrimaryControlForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control foreground color hover.
        /// </summary>
        /// <value>The color of the primary control foreground color hover.</value>
        public static System.Windows.Media.Color PrimaryControlForegroundColorHover { get; internal set; } = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control foreground color pressed.
        /// </summary>
        /// <value>The color of the primary control foreground color pressed.</value>
        public static System.Windows.Media.Color PrimaryControlForegroundColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control foreground color checked.
        /// </summary>
        /// <value>The color of the primary control foreground color checked.</value>
        public static System.Windows.Media.Color PrimaryControlForegroundColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control border.
        /// </summary>
        /// <value>The color of the primary control border.</value>
        public static System.Windows.Media.Color PrimaryControlBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryControlBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control check hover.
        /// </summary>
        /// <value>The color of the primary control check hover.</value>
        public static System.Windows.Media.Color PrimaryControlCheckHover { get; internal set; } = BrandCyveZoColors.PrimaryControlCheckHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control check pressed.
        /// </summary>
        /// <value>The color of the primary control check pressed.</value>
        public static System.Windows.Media.Color PrimaryControlCheckPressed { get; internal set; } = BrandCyveZoColors.PrimaryControlCheckPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control check checked.
        /// </summary>
        /// <value>The color of the primary control check checked.</value>
        public static System.Windows.Media.Color PrimaryControlCheckChecked { get; internal set; } = BrandCyveZoColors.PrimaryControlCheckChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary control check border.
        /// </summary>
        /// <value>The color of the primary control check border.</value>
        public static System.Windows.Media.Color PrimaryControlCheckBorder { get; internal set; } = BrandCyveZoColors.PrimaryControlCheckBorder.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control background.
        /// </summary>
        /// <value>The color of the secondary control background.</value>
        public static System.Windows.Media.Color SecondaryControlBackgroundColor { get; internal set; } = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control background color hover.
        /// </summary>
        /// <value>The color of the secondary control background color hover.</value>
        public static System.Windows.Media.Color SecondaryControlBackgroundColorHover { get; internal set; } = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control background color pressed.
        /// </summary>
        /// <value>The color of the secondary control background color pressed.</value>
        public static System.Windows.Media.Color SecondaryControlBackgroundColorPressed { get; internal set; } = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control background color checked.
        /// </summary>
        /// <value>The color of the secondary control background color checked.</value>
        public static System.Windows.Media.Color SecondaryControlBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control foreground.
        /// </summary>
        /// <value>The color of the secondary control foreground.</value>
        public static System.Windows.Media.Color SecondaryControlForegroundColor { get; internal set; } = BrandCyveZoColors.SecondaryControlForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control foreground color hover.
        /// </summary>
        /// <value>The color of the secondary control foreground color hover.</value>
        public static System.Windows.Media.Color SecondaryControlForegroundColorHover { get; internal set; } = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control foreground color pressed.
        /// </summary>
        /// <value>The color of the secondary control foreground color pressed.</value>
        public static System.Windows.Media.Color SecondaryControlForegroundColorPressed { get; internal set; } = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control foreground color checked.
        /// </summary>
        /// <value>The color of the secondary control foreground color checked.</value>
        public static System.Windows.Media.Color SecondaryControlForegroundColorChecked { get; internal set; } = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary control border.
        /// </summary>
        /// <value>The color of the secondary control border.</value>
        public static System.Windows.Media.Color SecondaryControlBorderColor { get; internal set; } = BrandCyveZoColors.SecondaryControlBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control background.
        /// </summary>
        /// <value>The color of the tertiary control background.</value>
        public static System.Windows.Media.Color TertiaryControlBackgroundColor { get; internal set; } = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control background color hover.
        /// </summary>
        /// <value>The color of the tertiary control background color hover.</value>
        public static System.Windows.Media.Color TertiaryControlBackgroundColorHover { get; internal set; } = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control background color pressed.
        /// </summary>
        /// <value>The color of the tertiary control background color pressed.</value>
        public static System.Windows.Media.Color TertiaryControlBackgroundColorPressed { get; internal set; } = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control background color checked.
        /// </summary>
        /// <value>The color of the tertiary control background color checked.</value>
        public static System.Windows.Media.Color TertiaryControlBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control foreground.
        /// </summary>
        /// <value>The color of the tertiary control foreground.</value>
        public static System.Windows.Media.Color TertiaryControlForegroundColor { get; internal set; } = BrandCyveZoColors.TertiaryControlForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control foreground color hover.
        /// </summary>
        /// <value>The color of the tertiary control foreground color hover.</value>
        public static System.Windows.Media.Color TertiaryControlForegroundColorHover { get; internal set; } = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control foreground color pressed.
        /// </summary>
        /// <value>The color of the tertiary control foreground color pressed.</value>
        public static System.Windows.Media.Color TertiaryControlForegroundColorPressed { get; internal set; } = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control foreground color checked.
        /// </summary>
        /// <value>The color of the tertiary control foreground color checked.</value>
        public static System.Windows.Media.Color TertiaryControlForegroundColorChecked { get; internal set; } = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary control border.
        /// </summary>
        /// <value>The color of the tertiary control border.</value>
        public static System.Windows.Media.Color TertiaryControlBorderColor { get; internal set; } = BrandCyveZoColors.TertiaryControlBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list background.
        /// </summary>
        /// <value>The color of the primary list background.</value>
        public static System.Windows.Media.Color PrimaryListBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimaryListBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list foreground.
        /// </summary>
        /// <value>The color of the primary list foreground.</value>
        public static System.Windows.Media.Color PrimaryListForegroundColor { get; internal set; } = BrandCyveZoColors.PrimaryListForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list foreground color hover.
        /// </summary>
        /// <value>The color of the primary list foreground color hover.</value>
        public static System.Windows.Media.Color PrimaryListForegroundColorHover { get; internal set; } = BrandCyveZoColors.PrimaryListForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list foreground color pressed.
        /// </summary>
        /// <value>The color of the primary list foreground color pressed.</value>
        public static System.Windows.Media.Color PrimaryListForegroundColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryListForegroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list foreground color checked.
        /// </summary>
        /// <value>The color of the primary list foreground color checked.</value>
        public static System.Windows.Media.Color PrimaryListForegroundColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryListForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list border.
        /// </summary>
        /// <value>The color of the primary list border.</value>
        public static System.Windows.Media.Color PrimaryListBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryListBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary list item border.
        /// </summary>
        /// <value>The color of the primary list item border.</value>
        public static System.Windows.Media.Color PrimaryListItemBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryListItemBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary list foreground.
        /// </summary>
        /// <value>The color of the secondary list foreground.</value>
        public static System.Windows.Media.Color SecondaryListForegroundColor { get; internal set; } = BrandCyveZoColors.SecondaryListForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header background.
        /// </summary>
        /// <value>The color of the cell header background.</value>
        public static System.Windows.Media.Color CellHeaderBackgroundColor { get; internal set; } = BrandCyveZoColors.CellHeaderBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header background color hover.
        /// </summary>
        /// <value>The color of the cell header background color hover.</value>
        public static System.Windows.Media.Color CellHeaderBackgroundColorHover { get; internal set; } = BrandCyveZoColors.CellHeaderBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header background color checked.
        /// </summary>
        /// <value>The color of the cell header background color checked.</value>
        public static System.Windows.Media.Color CellHeaderBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.CellHeaderBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header foreground.
        /// </summary>
        /// <value>The color of the cell header foreground.</value>
        public static System.Windows.Media.Color CellHeaderForegroundColor { get; internal set; } = BrandCyveZoColors.CellHeaderForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header foreground color hover.
        /// </summary>
        /// <value>The color of the cell header foreground color hover.</value>
        public static System.Windows.Media.Color CellHeaderForegroundColorHover { get; internal set; } = BrandCyveZoColors.CellHeaderForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header foreground color checked.
        /// </summary>
        /// <value>The color of the cell header foreground color checked.</value>
        public static System.Windows.Media.Color CellHeaderForegroundColorChecked { get; internal set; } = BrandCyveZoColors.CellHeaderForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell header border.
        /// </summary>
        /// <value>The color of the cell header border.</value>
        public static System.Windows.Media.Color CellHeaderBorderColor { get; internal set; } = BrandCyveZoColors.CellHeaderBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell background.
        /// </summary>
        /// <value>The color of the cell background.</value>
        public static System.Windows.Media.Color CellBackgroundColor { get; internal set; } = BrandCyveZoColors.CellBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell background color hover.
        /// </summary>
        /// <value>The color of the cell background color hover.</value>
        public static System.Windows.Media.Color CellBackgroundColorHover { get; internal set; } = BrandCyveZoColors.CellBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell background color checked.
        /// </summary>
        /// <value>The color of the cell background color checked.</value>
        public static System.Windows.Media.Color CellBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.CellBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell foreground.
        /// </summary>
        /// <value>The color of the cell foreground.</value>
        public static System.Windows.Media.Color CellForegroundColor { get; internal set; } = BrandCyveZoColors.CellForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell foreground color hover.
        /// </summary>
        /// <value>The color of the cell foreground color hover.</value>
        public static System.Windows.Media.Color CellForegroundColorHover { get; internal set; } = BrandCyveZoColors.CellForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell foreground color checked.
        /// </summary>
        /// <value>The color of the cell foreground color checked.</value>
        public static System.Windows.Media.Color CellForegroundColorChecked { get; internal set; } = BrandCyveZoColors.CellForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the cell border.
        /// </summary>
        /// <value>The color of the cell border.</value>
        public static System.Windows.Media.Color CellBorderColor { get; internal set; } = BrandCyveZoColors.CellBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the other background.
        /// </summary>
        /// <value>The color of the other background.</value>
        public static System.Windows.Media.Color OtherBackgroundColor { get; internal set; } = BrandCyveZoColors.OtherBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the other foreground.
        /// </summary>
        /// <value>The color of the other foreground.</value>
        public static System.Windows.Media.Color OtherForegroundColor { get; internal set; } = BrandCyveZoColors.OtherForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the other border.
        /// </summary>
        /// <value>The color of the other border.</value>
        public static System.Windows.Media.Color OtherBorderColor { get; internal set; } = BrandCyveZoColors.OtherBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button background.
        /// </summary>
        /// <value>The color of the primary button background.</value>
        public static System.Windows.Media.Color PrimaryButtonBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimaryButtonBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button background color hover.
        /// </summary>
        /// <value>The color of the primary button background color hover.</value>
        public static System.Windows.Media.Color PrimaryButtonBackgroundColorHover { get; internal set; } = BrandCyveZoColors.PrimaryButtonBackgroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button background color pressed.
        /// </summary>
        /// <value>The color of the primary button background color pressed.</value>
        public static System.Windows.Media.Color PrimaryButtonBackgroundColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryButtonBackgroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button background color checked.
        /// </summary>
        /// <value>The color of the primary button background color checked.</value>
        public static System.Windows.Media.Color PrimaryButtonBackgroundColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryButtonBackgroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button foreground.
        /// </summary>
        /// <value>The color of the primary button foreground.</value>
        public static System.Windows.Media.Color PrimaryButtonForegroundColor { get; internal set; } = BrandCyveZoColors.PrimaryButtonForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button foreground color hover.
        /// </summary>
        /// <value>The color of the primary button foreground color hover.</value>
        public static System.Windows.Media.Color PrimaryButtonForegroundColorHover { get; internal set; } = BrandCyveZoColors.PrimaryButtonForegroundCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button foreground color pressed.
        /// </summary>
        /// <value>The color of the primary button foreground color pressed.</value>
        public static System.Windows.Media.Color PrimaryButtonForegroundColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryButtonForegroundCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button foreground color checked.
        /// </summary>
        /// <value>The color of the primary button foreground color checked.</value>
        public static System.Windows.Media.Color PrimaryButtonForegroundColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryButtonForegroundCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button border.
        /// </summary>
        /// <value>The color of the primary button border.</value>
        public static System.Windows.Media.Color PrimaryButtonBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryButtonBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button border color hover.
        /// </summary>
        /// <value>The color of the primary button border color hover.</value>
        public static System.Windows.Media.Color PrimaryButtonBorderColorHover { get; internal set; } = BrandCyveZoColors.PrimaryButtonBorderCyveZoColorHover.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button border color pressed.
        /// </summary>
        /// <value>The color of the primary button border color pressed.</value>
        public static System.Windows.Media.Color PrimaryButtonBorderColorPressed { get; internal set; } = BrandCyveZoColors.PrimaryButtonBorderCyveZoColorPressed.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary button border color checked.
        /// </summary>
        /// <value>The color of the primary button border color checked.</value>
        public static System.Windows.Media.Color PrimaryButtonBorderColorChecked { get; internal set; } = BrandCyveZoColors.PrimaryButtonBorderCyveZoColorChecked.ConvertToColor();
        /// <summary>
        /// Gets the color of the title background.
        /// </summary>
        /// <value>The color of the title background.</value>
        public static System.Windows.Media.Color TitleBackgroundColor { get; internal set; } = BrandCyveZoColors.TitleBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title background color hover.
        /// </summary>
        /// <value>The color of the title background color hover.</value>
        public static System.Windows.Media.Color TitleBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.TitleBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title background pressed.
        /// </summary>
        /// <value>The color of the title background pressed.</value>
        public static System.Windows.Media.Color TitleBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.TitleBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title background checked.
        /// </summary>
        /// <value>The color of the title background checked.</value>
        public static System.Windows.Media.Color TitleBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.TitleBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title foreground.
        /// </summary>
        /// <value>The color of the title foreground.</value>
        public static System.Windows.Media.Color TitleForegroundColor { get; internal set; } = BrandCyveZoColors.TitleForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title foreground color hover.
        /// </summary>
        /// <value>The color of the title foreground color hover.</value>
        public static System.Windows.Media.Color TitleForegroundHoverColor { get; internal set; } = BrandCyveZoColors.TitleForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title foreground pressed.
        /// </summary>
        /// <value>The color of the title foreground pressed.</value>
        public static System.Windows.Media.Color TitleForegroundPressedColor { get; internal set; } = BrandCyveZoColors.TitleForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title foreground checked.
        /// </summary>
        /// <value>The color of the title foreground checked.</value>
        public static System.Windows.Media.Color TitleForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.TitleForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title border.
        /// </summary>
        /// <value>The color of the title border.</value>
        public static System.Windows.Media.Color TitleBorderColor { get; internal set; } = BrandCyveZoColors.TitleBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title border color hover.
        /// </summary>
        /// <value>The color of the title border color hover.</value>
        public static System.Windows.Media.Color TitleBorderHoverColor { get; internal set; } = BrandCyveZoColors.TitleBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title border pressed.
        /// </summary>
        /// <value>The color of the title border pressed.</value>
        public static System.Windows.Media.Color TitleBorderPressedColor { get; internal set; } = BrandCyveZoColors.TitleBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title border checked.
        /// </summary>
        /// <value>The color of the title border checked.</value>
        public static System.Windows.Media.Color TitleBorderCheckedColor { get; internal set; } = BrandCyveZoColors.TitleBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the title foreground disabled.
        /// </summary>
        /// <value>The color of the title foreground disabled.</value>
        public static System.Windows.Media.Color TitleForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.TitleForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu background.
        /// </summary>
        /// <value>The color of the menu background.</value>
        public static System.Windows.Media.Color MenuBackgroundColor { get; internal set; } = BrandCyveZoColors.MenuBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu background color hover.
        /// </summary>
        /// <value>The color of the menu background color hover.</value>
        public static System.Windows.Media.Color MenuBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.MenuBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu background pressed.
        /// </summary>
        /// <value>The color of the menu background pressed.</value>
        public static System.Windows.Media.Color MenuBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.MenuBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu background checked.
        /// </summary>
        /// <value>The color of the menu background checked.</value>
        public static System.Windows.Media.Color MenuBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.MenuBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu foreground.
        /// </summary>
        /// <value>The color of the menu foreground.</value>
        public static System.Windows.Media.Color MenuForegroundColor { get; internal set; } = BrandCyveZoColors.MenuForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu foreground color hover.
        /// </summary>
        /// <value>The color of the menu foreground color hover.</value>
        public static System.Windows.Media.Color MenuForegroundHoverColor { get; internal set; } = BrandCyveZoColors.MenuForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu foreground pressed.
        /// </summary>
        /// <value>The color of the menu foreground pressed.</value>
        public static System.Windows.Media.Color MenuForegroundPressedColor { get; internal set; } = BrandCyveZoColors.MenuForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu foreground checked.
        /// </summary>
        /// <value>The color of the menu foreground checked.</value>
        public static System.Windows.Media.Color MenuForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.MenuForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu border.
        /// </summary>
        /// <value>The color of the menu border.</value>
        public static System.Windows.Media.Color MenuBorderColor { get; internal set; } = BrandCyveZoColors.MenuBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu border color hover.
        /// </summary>
        /// <value>The color of the menu border color hover.</value>
        public static System.Windows.Media.Color MenuBorderHoverColor { get; internal set; } = BrandCyveZoColors.MenuBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu border pressed.
        /// </summary>
        /// <value>The color of the menu border pressed.</value>
        public static System.Windows.Media.Color MenuBorderPressedColor { get; internal set; } = BrandCyveZoColors.MenuBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu border checked.
        /// </summary>
        /// <value>The color of the menu border checked.</value>
        public static System.Windows.Media.Color MenuBorderCheckedColor { get; internal set; } = BrandCyveZoColors.MenuBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the menu foreground disabled.
        /// </summary>
        /// <value>The color of the menu foreground disabled.</value>
        public static System.Windows.Media.Color MenuForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.MenuForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation background.
        /// </summary>
        /// <value>The color of the primary navigation background.</value>
        public static System.Windows.Media.Color PrimaryNavigationBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation background color hover.
        /// </summary>
        /// <value>The color of the primary navigation background color hover.</value>
        public static System.Windows.Media.Color PrimaryNavigationBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation background pressed.
        /// </summary>
        /// <value>The color of the primary navigation background pressed.</value>
        public static System.Windows.Media.Color PrimaryNavigationBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation background checked.
        /// </summary>
        /// <value>The color of the primary navigation background checked.</value>
        public static System.Windows.Media.Color PrimaryNavigationBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation foreground.
        /// </summary>
        /// <value>The color of the primary navigation foreground.</value>
        public static System.Windows.Media.Color PrimaryNavigationForegroundColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation foreground color hover.
        /// </summary>
        /// <value>The color of the primary navigation foreground color hover.</value>
        public static System.Windows.Media.Color PrimaryNavigationForegroundHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation foreground pressed.
        /// </summary>
        /// <value>The color of the primary navigation foreground pressed.</value>
        public static System.Windows.Media.Color PrimaryNavigationForegroundPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation foreground checked.
        /// </summary>
        /// <value>The color of the primary navigation foreground checked.</value>
        public static System.Windows.Media.Color PrimaryNavigationForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation border.
        /// </summary>
        /// <value>The color of the primary navigation border.</value>
        public static System.Windows.Media.Color PrimaryNavigationBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation border color hover.
        /// </summary>
        /// <value>The color of the primary navigation border color hover.</value>
        public static System.Windows.Media.Color PrimaryNavigationBorderHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation border pressed.
        /// </summary>
        /// <value>The color of the primary navigation border pressed.</value>
        public static System.Windows.Media.Color PrimaryNavigationBorderPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation border checked.
        /// </summary>
        /// <value>The color of the primary navigation border checked.</value>
        public static System.Windows.Media.Color PrimaryNavigationBorderCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary navigation foreground disabled.
        /// </summary>
        /// <value>The color of the primary navigation foreground disabled.</value>
        public static System.Windows.Media.Color PrimaryNavigationForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.PrimaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation background.
        /// </summary>
        /// <value>The color of the secondary navigation background.</value>
        public static System.Windows.Media.Color SecondaryNavigationBackgroundColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation background color hover.
        /// </summary>
        /// <value>The color of the secondary navigation background color hover.</value>
        public static System.Windows.Media.Color SecondaryNavigationBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation background pressed.
        /// </summary>
        /// <value>The color of the secondary navigation background pressed.</value>
        public static System.Windows.Media.Color SecondaryNavigationBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation background checked.
        /// </summary>
        /// <value>The color of the secondary navigation background checked.</value>
        public static System.Windows.Media.Color SecondaryNavigationBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation foreground.
        /// </summary>
        /// <value>The color of the secondary navigation foreground.</value>
        public static System.Windows.Media.Color SecondaryNavigationForegroundColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation foreground color hover.
        /// </summary>
        /// <value>The color of the secondary navigation foreground color hover.</value>
        public static System.Windows.Media.Color SecondaryNavigationForegroundHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation foreground pressed.
        /// </summary>
        /// <value>The color of the secondary navigation foreground pressed.</value>
        public static System.Windows.Media.Color SecondaryNavigationForegroundPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation foreground checked.
        /// </summary>
        /// <value>The color of the secondary navigation foreground checked.</value>
        public static System.Windows.Media.Color SecondaryNavigationForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation border.
        /// </summary>
        /// <value>The color of the secondary navigation border.</value>
        public static System.Windows.Media.Color SecondaryNavigationBorderColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation border color hover.
        /// </summary>
        /// <value>The color of the secondary navigation border color hover.</value>
        public static System.Windows.Media.Color SecondaryNavigationBorderHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation border pressed.
        /// </summary>
        /// <value>The color of the secondary navigation border pressed.</value>
        public static System.Windows.Media.Color SecondaryNavigationBorderPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation border checked.
        /// </summary>
        /// <value>The color of the secondary navigation border checked.</value>
        public static System.Windows.Media.Color SecondaryNavigationBorderCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary navigation foreground disabled.
        /// </summary>
        /// <value>The color of the secondary navigation foreground disabled.</value>
        public static System.Windows.Media.Color SecondaryNavigationForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.SecondaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation background.
        /// </summary>
        /// <value>The color of the tertiary navigation background.</value>
        public static System.Windows.Media.Color TertiaryNavigationBackgroundColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation background color hover.
        /// </summary>
        /// <value>The color of the tertiary navigation background color hover.</value>
        public static System.Windows.Media.Color TertiaryNavigationBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation background pressed.
        /// </summary>
        /// <value>The color of the tertiary navigation background pressed.</value>
        public static System.Windows.Media.Color TertiaryNavigationBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation background checked.
        /// </summary>
        /// <value>The color of the tertiary navigation background checked.</value>
        public static System.Windows.Media.Color TertiaryNavigationBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation foreground.
        /// </summary>
        /// <value>The color of the tertiary navigation foreground.</value>
        public static System.Windows.Media.Color TertiaryNavigationForegroundColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation foreground color hover.
        /// </summary>
        /// <value>The color of the tertiary navigation foreground color hover.</value>
        public static System.Windows.Media.Color TertiaryNavigationForegroundHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation foreground pressed.
        /// </summary>
        /// <value>The color of the tertiary navigation foreground pressed.</value>
        public static System.Windows.Media.Color TertiaryNavigationForegroundPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation foreground checked.
        /// </summary>
        /// <value>The color of the tertiary navigation foreground checked.</value>
        public static System.Windows.Media.Color TertiaryNavigationForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation border.
        /// </summary>
        /// <value>The color of the tertiary navigation border.</value>
        public static System.Windows.Media.Color TertiaryNavigationBorderColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation border color hover.
        /// </summary>
        /// <value>The color of the tertiary navigation border color hover.</value>
        public static System.Windows.Media.Color TertiaryNavigationBorderHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation border pressed.
        /// </summary>
        /// <value>The color of the tertiary navigation border pressed.</value>
        public static System.Windows.Media.Color TertiaryNavigationBorderPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation border checked.
        /// </summary>
        /// <value>The color of the tertiary navigation border checked.</value>
        public static System.Windows.Media.Color TertiaryNavigationBorderCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary navigation foreground disabled.
        /// </summary>
        /// <value>The color of the tertiary navigation foreground disabled.</value>
        public static System.Windows.Media.Color TertiaryNavigationForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.TertiaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal header background.
        /// </summary>
        /// <value>The color of the modal header background.</value>
        public static System.Windows.Media.Color ModalHeaderBackgroundColor { get; internal set; } = BrandCyveZoColors.ModalHeaderBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal header foreground.
        /// </summary>
        /// <value>The color of the modal header foreground.</value>
        public static System.Windows.Media.Color ModalHeaderForegroundColor { get; internal set; } = BrandCyveZoColors.ModalHeaderForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal header border.
        /// </summary>
        /// <value>The color of the modal header border.</value>
        public static System.Windows.Media.Color ModalHeaderBorderColor { get; internal set; } = BrandCyveZoColors.ModalHeaderBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal footer background.
        /// </summary>
        /// <value>The color of the modal footer background.</value>
        public static System.Windows.Media.Color ModalFooterBackgroundColor { get; internal set; } = BrandCyveZoColors.ModalFooterBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal footer foreground.
        /// </summary>
        /// <value>The color of the modal footer foreground.</value>
        public static System.Windows.Media.Color ModalFooterForegroundColor { get; internal set; } = BrandCyveZoColors.ModalFooterForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal footer border.
        /// </summary>
        /// <value>The color of the modal footer border.</value>
        public static System.Windows.Media.Color ModalFooterBorderColor { get; internal set; } = BrandCyveZoColors.ModalFooterBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal background.
        /// </summary>
        /// <value>The color of the modal background.</value>
        public static System.Windows.Media.Color ModalBackgroundColor { get; internal set; } = BrandCyveZoColors.ModalBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal background color hover.
        /// </summary>
        /// <value>The color of the modal background color hover.</value>
        public static System.Windows.Media.Color ModalBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.ModalBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal background pressed.
        /// </summary>
        /// <value>The color of the modal background pressed.</value>
        public static System.Windows.Media.Color ModalBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.ModalBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal background checked.
        /// </summary>
        /// <value>The color of the modal background checked.</value>
        public static System.Windows.Media.Color ModalBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.ModalBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal foreground.
        /// </summary>
        /// <value>The color of the modal foreground.</value>
        public static System.Windows.Media.Color ModalForegroundColor { get; internal set; } = BrandCyveZoColors.ModalForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal foreground color hover.
        /// </summary>
        /// <value>The color of the modal foreground color hover.</value>
        public static System.Windows.Media.Color ModalForegroundHoverColor { get; internal set; } = BrandCyveZoColors.ModalForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal foreground pressed.
        /// </summary>
        /// <value>The color of the modal foreground pressed.</value>
        public static System.Windows.Media.Color ModalForegroundPressedColor { get; internal set; } = BrandCyveZoColors.ModalForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal foreground checked.
        /// </summary>
        /// <value>The color of the modal foreground checked.</value>
        public static System.Windows.Media.Color ModalForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.ModalForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal border.
        /// </summary>
        /// <value>The color of the modal border.</value>
        public static System.Windows.Media.Color ModalBorderColor { get; internal set; } = BrandCyveZoColors.ModalBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal border color hover.
        /// </summary>
        /// <value>The color of the modal border color hover.</value>
        public static System.Windows.Media.Color ModalBorderHoverColor { get; internal set; } = BrandCyveZoColors.ModalBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal border pressed.
        /// </summary>
        /// <value>The color of the modal border pressed.</value>
        public static System.Windows.Media.Color ModalBorderPressedColor { get; internal set; } = BrandCyveZoColors.ModalBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal border checked.
        /// </summary>
        /// <value>The color of the modal border checked.</value>
        public static System.Windows.Media.Color ModalBorderCheckedColor { get; internal set; } = BrandCyveZoColors.ModalBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the modal foreground disabled.
        /// </summary>
        /// <value>The color of the modal foreground disabled.</value>
        public static System.Windows.Media.Color ModalForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.ModalForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button background.
        /// </summary>
        /// <value>The color of the primary footer button background.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button background hover.
        /// </summary>
        /// <value>The color of the primary footer button background hover.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button background pressed.
        /// </summary>
        /// <value>The color of the primary footer button background pressed.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button background checked.
        /// </summary>
        /// <value>The color of the primary footer button background checked.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button foreground.
        /// </summary>
        /// <value>The color of the primary footer button foreground.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonForegroundColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button foreground color hover.
        /// </summary>
        /// <value>The color of the primary footer button foreground color hover.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonForegroundHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button foreground pressed.
        /// </summary>
        /// <value>The color of the primary footer button foreground pressed.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonForegroundPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button foreground checked.
        /// </summary>
        /// <value>The color of the primary footer button foreground checked.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button border.
        /// </summary>
        /// <value>The color of the primary footer button border.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBorderColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button border color hover.
        /// </summary>
        /// <value>The color of the primary footer button border color hover.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBorderHoverColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button border pressed.
        /// </summary>
        /// <value>The color of the primary footer button border pressed.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBorderPressedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button border checked.
        /// </summary>
        /// <value>The color of the primary footer button border checked.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBorderCheckedColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary footer button background disabled.
        /// </summary>
        /// <value>The color of the primary footer button background disabled.</value>
        public static System.Windows.Media.Color PrimaryFooterButtonBackgroundDisabledColor { get; internal set; } = BrandCyveZoColors.PrimaryFooterButtonBackgroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button background.
        /// </summary>
        /// <value>The color of the secondary footer button background.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBackgroundColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button background hover.
        /// </summary>
        /// <value>The color of the secondary footer button background hover.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button background pressed.
        /// </summary>
        /// <value>The color of the secondary footer button background pressed.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button background checked.
        /// </summary>
        /// <value>The color of the secondary footer button background checked.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button foreground.
        /// </summary>
        /// <value>The color of the secondary footer button foreground.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonForegroundColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button foreground color hover.
        /// </summary>
        /// <value>The color of the secondary footer button foreground color hover.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonForegroundHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button foreground pressed.
        /// </summary>
        /// <value>The color of the secondary footer button foreground pressed.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonForegroundPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button foreground checked.
        /// </summary>
        /// <value>The color of the secondary footer button foreground checked.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button border.
        /// </summary>
        /// <value>The color of the secondary footer button border.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBorderColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button border color hover.
        /// </summary>
        /// <value>The color of the secondary footer button border color hover.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBorderHoverColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button border pressed.
        /// </summary>
        /// <value>The color of the secondary footer button border pressed.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBorderPressedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button border checked.
        /// </summary>
        /// <value>The color of the secondary footer button border checked.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBorderCheckedColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button background disabled.
        /// </summary>
        /// <value>The color of the secondary footer button background disabled.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonBackgroundDisabledColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonBackgroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the secondary footer button foreground disabled.
        /// </summary>
        /// <value>The color of the secondary footer button foreground disabled.</value>
        public static System.Windows.Media.Color SecondaryFooterButtonForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.SecondaryFooterButtonForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button background.
        /// </summary>
        /// <value>The color of the tertiary footer button background.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBackgroundColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button background hover.
        /// </summary>
        /// <value>The color of the tertiary footer button background hover.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBackgroundHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBackgroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button background pressed.
        /// </summary>
        /// <value>The color of the tertiary footer button background pressed.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBackgroundPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBackgroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button background checked.
        /// </summary>
        /// <value>The color of the tertiary footer button background checked.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button foreground.
        /// </summary>
        /// <value>The color of the tertiary footer button foreground.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonForegroundColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button foreground color hover.
        /// </summary>
        /// <value>The color of the tertiary footer button foreground color hover.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonForegroundHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button foreground pressed.
        /// </summary>
        /// <value>The color of the tertiary footer button foreground pressed.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonForegroundPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonForegroundPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button foreground checked.
        /// </summary>
        /// <value>The color of the tertiary footer button foreground checked.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button border.
        /// </summary>
        /// <value>The color of the tertiary footer button border.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBorderColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button border color hover.
        /// </summary>
        /// <value>The color of the tertiary footer button border color hover.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBorderHoverColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBorderHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button border pressed.
        /// </summary>
        /// <value>The color of the tertiary footer button border pressed.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBorderPressedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBorderPressedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button border checked.
        /// </summary>
        /// <value>The color of the tertiary footer button border checked.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonBorderCheckedColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the tertiary footer button foreground disabled.
        /// </summary>
        /// <value>The color of the tertiary footer button foreground disabled.</value>
        public static System.Windows.Media.Color TertiaryFooterButtonForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.TertiaryFooterButtonForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented background.
        /// </summary>
        /// <value>The color of the primary segmented background.</value>
        public static System.Windows.Media.Color PrimarySegmentedBackgroundColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBackgroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented background checked.
        /// </summary>
        /// <value>The color of the primary segmented background checked.</value>
        public static System.Windows.Media.Color PrimarySegmentedBackgroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBackgroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented background checked disable.
        /// </summary>
        /// <value>The color of the primary segmented background checked disable.</value>
        public static System.Windows.Media.Color PrimarySegmentedBackgroundCheckedDisableColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBackgroundCheckedDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented foreground.
        /// </summary>
        /// <value>The color of the primary segmented foreground.</value>
        public static System.Windows.Media.Color PrimarySegmentedForegroundColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedForegroundCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented foreground color hover.
        /// </summary>
        /// <value>The color of the primary segmented foreground color hover.</value>
        public static System.Windows.Media.Color PrimarySegmentedForegroundHoverColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedForegroundHoverCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented foreground checked.
        /// </summary>
        /// <value>The color of the primary segmented foreground checked.</value>
        public static System.Windows.Media.Color PrimarySegmentedForegroundCheckedColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedForegroundCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented foreground disabled.
        /// </summary>
        /// <value>The color of the primary segmented foreground disabled.</value>
        public static System.Windows.Media.Color PrimarySegmentedForegroundDisabledColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedForegroundDisabledCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented border.
        /// </summary>
        /// <value>The color of the primary segmented border.</value>
        public static System.Windows.Media.Color PrimarySegmentedBorderColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBorderCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented border checked.
        /// </summary>
        /// <value>The color of the primary segmented border checked.</value>
        public static System.Windows.Media.Color PrimarySegmentedBorderCheckedColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBorderCheckedCyveZoColor.ConvertToColor();
        /// <summary>
        /// Gets the color of the primary segmented border checked disabled.
        /// </summary>
        /// <value>The color of the primary segmented border checked disabled.</value>
        public static System.Windows.Media.Color PrimarySegmentedBorderCheckedDisabledColor { get; internal set; } = BrandCyveZoColors.PrimarySegmentedBorderCheckedDisabledCyveZoColor.ConvertToColor();

        /// <summary>
        /// Initializes the specified is safe.
        /// </summary>
        /// <param name="isSafe">if set to <c>true</c> [is safe].</param>
        public static void Initialize(bool isSafe = true)
        {
            // Refresh first resets every color it assigns back to its brand default, so a value
            // changed earlier through UpdateBrandColorByName or UpdateBrandColorsByType is
            // replaced before the brushes are built.
            Refresh();
            // Runtime fields of this type include the compiler-generated backing fields of the
            // auto-properties, such as "<DisabledColor>k__BackingField". They do not include the
            // properties themselves, so each color is reached through its backing field.
            var fields = typeof(BrandColors).GetRuntimeFields();
            // Every field of this static class is static, so this filter keeps all of them even
            // though the backing fields are private. Each kept field must hold a Color, because
            // the cast below depends on it.
            List<FieldInfo> myFields = fields?.Where(x => x.IsPublic || x.IsStatic)?.ToList();
            // The null checks on the result of Where and ToList never trigger here. When there are
            // no fields, the list is empty and the loop below does not run.
            if (myFields != null)
            {
                for (int i = 0; i < myFields.Count; i++)
                {
                    var field = myFields[i];
                    // Each kept field becomes exactly one brush, in the order reflection returns
                    // the fields.
                    if (field != null)
                    {
                        // A null target is correct for a static field. The value comes back boxed,
                        // so it still has to be unboxed.
                        var color = field.GetValue(null);
                        // Unboxing needs the exact Color type. A field of any other type added to
                        // this class would throw InvalidCastException here.
                        SolidColorBrush brush = new((System.Windows.Media.Color)color);
                        // Turns a backing field name into a resource key. For example,
                        // "<DisabledColor>k__BackingField" becomes
                        // "<DisabledBrush>k__BackingField", then "DisabledBrush>k__BackingField",
                        // then "DisabledBrush". Replace changes every occurrence of "Color", so
                        // "PrimaryControlBackgroundColorHover" becomes
                        // "PrimaryControlBackgroundBrushHover". A name without "Color", such as
                        // "PrimaryControlCheckHover", is used unchanged as the key. If two
                        // properties map to the same key, they register the same entry twice.
                        var key = field.Name.Replace("Color", "Brush").Replace("<", string.Empty).Replace(">k__BackingField", string.Empty);
                        // isSafe defaults to true. It picks between the Try form and the plain
                        // form of the resource-dictionary add for every key in this pass.
                        if (isSafe)
                        {
                            key.TryAddValueToResourceDictionary(brush);
                        }
                        else
                        {
                            key.AddValueToResourceDictionary(brush);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Updates the brand color by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="color">The color.</param>
        public static void UpdateBrandColorByName(string name, System.Windows.Media.Color color)
        {
            // The name is matched against the members of this class, so it must be a property name
            // such as "DisabledColor", not a brush key. Only the color value changes here; brushes
            // registered earlier are not rebuilt by this call.
            color.UpdatePublicOrStaticFieldByName(typeof(BrandColors), name);
        }

        /// <summary>
        /// Updates the brand colors by type.
        /// </summary>
        /// <param name="overrideType">Type of the override.</param>
        public static void UpdateBrandColorsByType(Type overrideType)
        {
            // Copies values from the matching members of overrideType onto this class. As with a
            // single update, only the color values change, and Initialize resets through Refresh
            // before it builds any brushes.
            typeof(BrandColors).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        /// <summary>
        /// Refreshes the colors from the brand defaults.
        /// </summary>
        private static void Refresh()
        {
            // Sets each color from its brand value, in the same way the property initializers do.
            // The order of these assignments does not matter, because none of them reads another.
            DisabledColor = BrandCyveZoColors.DisabledCyveZoColor.ConvertToColor();
            DisabledPressedColor = BrandCyveZoColors.DisabledPressedCyveZoColor.ConvertToColor();
            DisabledDisabledColor = BrandCyveZoColors.DisabledDisabledCyveZoColor.ConvertToColor();
            PrimaryTextColor = BrandCyveZoColors.PrimaryTextCyveZoColor.ConvertToColor();
            SecondaryTextColor = BrandCyveZoColors.SecondaryTextCyveZoColor.ConvertToColor();
            TertiaryTextColor = BrandCyveZoColors.TertiaryTextCyveZoColor.ConvertToColor();
            QuaternaryTextColor = BrandCyveZoColors.QuaternaryTextCyveZoColor.ConvertToColor();
            PrimaryControlBackgroundColor = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColor.ConvertToColor();
            PrimaryControlBackgroundColorHover = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorHover.ConvertToColor();
            PrimaryControlBackgroundColorPressed = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorPressed.ConvertToColor();
            PrimaryControlBackgroundColorChecked = BrandCyveZoColors.PrimaryControlBackgroundCyveZoColorChecked.ConvertToColor();
            PrimaryControlForegroundColor = BrandCyveZoColors.PrimaryControlForegroundCyveZoColor.ConvertToColor();
            PrimaryControlForegroundColorHover = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorHover.ConvertToColor();
            PrimaryControlForegroundColorPressed = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorPressed.ConvertToColor();
            PrimaryControlForegroundColorChecked = BrandCyveZoColors.PrimaryControlForegroundCyveZoColorChecked.ConvertToColor();
            PrimaryControlBorderColor = BrandCyveZoColors.PrimaryControlBorderCyveZoColor.ConvertToColor();
            PrimaryControlCheckHover = BrandCyveZoColors.PrimaryControlCheckHover.ConvertToColor();
            PrimaryControlCheckPressed = BrandCyveZoColors.PrimaryControlCheckPressed.ConvertToColor();
            PrimaryControlCheckChecked = BrandCyveZoColors.PrimaryControlCheckChecked.ConvertToColor();
            PrimaryControlCheckBorder = BrandCyveZoColors.PrimaryControlCheckBorder.ConvertToColor();
            SecondaryControlBackgroundColor = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColor.ConvertToColor();
            SecondaryControlBackgroundColorHover = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorHover.ConvertToColor();
            SecondaryControlBackgroundColorPressed = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorPressed.ConvertToColor();
            SecondaryControlBackgroundColorChecked = BrandCyveZoColors.SecondaryControlBackgroundCyveZoColorChecked.ConvertToColor();
            SecondaryControlForegroundColor = BrandCyveZoColors.SecondaryControlForegroundCyveZoColor.ConvertToColor();
            SecondaryControlForegroundColorHover = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorHover.ConvertToColor();
            SecondaryControlForegroundColorPressed = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorPressed.ConvertToColor();
            SecondaryControlForegroundColorChecked = BrandCyveZoColors.SecondaryControlForegroundCyveZoColorChecked.ConvertToColor();
            SecondaryControlBorderColor = BrandCyveZoColors.SecondaryControlBorderCyveZoColor.ConvertToColor();
            TertiaryControlBackgroundColor = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColor.ConvertToColor();
            TertiaryControlBackgroundColorHover = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorHover.ConvertToColor();
            TertiaryControlBackgroundColorPressed = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorPressed.ConvertToColor();
            TertiaryControlBackgroundColorChecked = BrandCyveZoColors.TertiaryControlBackgroundCyveZoColorChecked.ConvertToColor();
            TertiaryControlForegroundColor = BrandCyveZoColors.TertiaryControlForegroundCyveZoColor.ConvertToColor();
            TertiaryControlForegroundColorHover = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorHover.ConvertToColor();
            TertiaryControlForegroundColorPressed = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorPressed.ConvertToColor();
            TertiaryControlForegroundColorChecked = BrandCyveZoColors.TertiaryControlForegroundCyveZoColorChecked.ConvertToColor();
            TertiaryControlBorderColor = BrandCyveZoColors.TertiaryControlBorderCyveZoColor.ConvertToColor();
            PrimaryListBackgroundColor = BrandCyveZoColors.PrimaryListBackgroundCyveZoColor.ConvertToColor();
            PrimaryListForegroundColor = BrandCyveZoColors.PrimaryListForegroundCyveZoColor.ConvertToColor();
            PrimaryListForegroundColorHover = BrandCyveZoColors.PrimaryListForegroundCyveZoColorHover.ConvertToColor();
            PrimaryListForegroundColorPressed = BrandCyveZoColors.PrimaryListForegroundCyveZoColorPressed.ConvertToColor();
            PrimaryListForegroundColorChecked = BrandCyveZoColors.PrimaryListForegroundCyveZoColorChecked.ConvertToColor();
            PrimaryListBorderColor = BrandCyveZoColors.PrimaryListBorderCyveZoColor.ConvertToColor();
            PrimaryListItemBorderColor = BrandCyveZoColors.PrimaryListItemBorderCyveZoColor.ConvertToColor();
            SecondaryListForegroundColor = BrandCyveZoColors.SecondaryListForegroundCyveZoColor.ConvertToColor();
            CellHeaderBackgroundColor = BrandCyveZoColors.CellHeaderBackgroundCyveZoColor.ConvertToColor();
            CellHeaderBackgroundColorHover = BrandCyveZoColors.CellHeaderBackgroundCyveZoColorHover.ConvertToColor();
            CellHeaderBackgroundColorChecked = BrandCyveZoColors.CellHeaderBackgroundCyveZoColorChecked.ConvertToColor();
            CellHeaderForegroundColor = BrandCyveZoColors.CellHeaderForegroundCyveZoColor.ConvertToColor();
            CellHeaderForegroundColorHover = BrandCyveZoColors.CellHeaderForegroundCyveZoColorHover.ConvertToColor();
            CellHeaderForegroundColorChecked = BrandCyveZoColors.CellHeaderForegroundCyveZoColorChecked.ConvertToColor();
            CellHeaderBorderColor = BrandCyveZoColors.CellHeaderBorderCyveZoColor.ConvertToColor();
            CellBackgroundColor = BrandCyveZoColors.CellBackgroundCyveZoColor.ConvertToColor();
            CellBackgroundColorHover = BrandCyveZoColors.CellBackgroundCyveZoColorHover.ConvertToColor();
            CellBackgroundColorChecked = BrandCyveZoColors.CellBackgroundCyveZoColorChecked.ConvertToColor();
            CellForegroundColor = BrandCyveZoColors.CellForegroundCyveZoColor.ConvertToColor();
            CellForegroundColorHover = BrandCyveZoColors.CellForegroundCyveZoColorHover.ConvertToColor();
            CellForegroundColorChecked = BrandCyveZoColors.CellForegroundCyveZoColorChecked.ConvertToColor();
            CellBorderColor = BrandCyveZoColors.CellBorderCyveZoColor.ConvertToColor();
            OtherBackgroundColor = BrandCyveZoColors.OtherBackgroundCyveZoColor.ConvertToColor();
            OtherForegroundColor = BrandCyveZoColors.OtherForegroundCyveZoColor.ConvertToColor();
            OtherBorderColor = BrandCyveZoColors.OtherBorderCyveZoColor.ConvertToColor();
            TitleBackgroundColor = BrandCyveZoColors.TitleBackgroundCyveZoColor.ConvertToColor();
            TitleBackgroundHoverColor = BrandCyveZoColors.TitleBackgroundHoverCyveZoColor.ConvertToColor();
            TitleBackgroundPressedColor = BrandCyveZoColors.TitleBackgroundPressedCyveZoColor.ConvertToColor();
            TitleBackgroundCheckedColor = BrandCyveZoColors.TitleBackgroundCheckedCyveZoColor.ConvertToColor();
            TitleForegroundColor = BrandCyveZoColors.TitleForegroundCyveZoColor.ConvertToColor();
            TitleForegroundHoverColor = BrandCyveZoColors.TitleForegroundHoverCyveZoColor.ConvertToColor();
            TitleForegroundPressedColor = BrandCyveZoColors.TitleForegroundPressedCyveZoColor.ConvertToColor();
            TitleForegroundCheckedColor = BrandCyveZoColors.TitleForegroundCheckedCyveZoColor.ConvertToColor();
            TitleBorderColor = BrandCyveZoColors.TitleBorderCyveZoColor.ConvertToColor();
            TitleBorderHoverColor = BrandCyveZoColors.TitleBorderHoverCyveZoColor.ConvertToColor();
            TitleBorderPressedColor = BrandCyveZoColors.TitleBorderPressedCyveZoColor.ConvertToColor();
            TitleBorderCheckedColor = BrandCyveZoColors.TitleBorderCheckedCyveZoColor.ConvertToColor();
            TitleForegroundDisabledColor = BrandCyveZoColors.TitleForegroundDisabledCyveZoColor.ConvertToColor();
            MenuBackgroundColor = BrandCyveZoColors.MenuBackgroundCyveZoColor.ConvertToColor();
            MenuBackgroundHoverColor = BrandCyveZoColors.MenuBackgroundHoverCyveZoColor.ConvertToColor();
            MenuBackgroundPressedColor = BrandCyveZoColors.MenuBackgroundPressedCyveZoColor.ConvertToColor();
            MenuBackgroundCheckedColor = BrandCyveZoColors.MenuBackgroundCheckedCyveZoColor.ConvertToColor();
            MenuForegroundColor = BrandCyveZoColors.MenuForegroundCyveZoColor.ConvertToColor();
            MenuForegroundHoverColor = BrandCyveZoColors.MenuForegroundHoverCyveZoColor.ConvertToColor();
            MenuForegroundPressedColor = BrandCyveZoColors.MenuForegroundPressedCyveZoColor.ConvertToColor();
            MenuForegroundCheckedColor = BrandCyveZoColors.MenuForegroundCheckedCyveZoColor.ConvertToColor();
            MenuBorderColor = BrandCyveZoColors.MenuBorderCyveZoColor.ConvertToColor();
            MenuBorderHoverColor = BrandCyveZoColors.MenuBorderHoverCyveZoColor.ConvertToColor();
            MenuBorderPressedColor = BrandCyveZoColors.MenuBorderPressedCyveZoColor.ConvertToColor();
            MenuBorderCheckedColor = BrandCyveZoColors.MenuBorderCheckedCyveZoColor.ConvertToColor();
            MenuForegroundDisabledColor = BrandCyveZoColors.MenuForegroundDisabledCyveZoColor.ConvertToColor();
            PrimaryNavigationBackgroundColor = BrandCyveZoColors.PrimaryNavigationBackgroundCyveZoColor.ConvertToColor();
            PrimaryNavigationBackgroundHoverColor = BrandCyveZoColors.PrimaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
            PrimaryNavigationBackgroundPressedColor = BrandCyveZoColors.PrimaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
            PrimaryNavigationBackgroundCheckedColor = BrandCyveZoColors.PrimaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
            PrimaryNavigationForegroundColor = BrandCyveZoColors.PrimaryNavigationForegroundCyveZoColor.ConvertToColor();
            PrimaryNavigationForegroundHoverColor = BrandCyveZoColors.PrimaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
            PrimaryNavigationForegroundPressedColor = BrandCyveZoColors.PrimaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
            PrimaryNavigationForegroundCheckedColor = BrandCyveZoColors.PrimaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
            PrimaryNavigationBorderColor = BrandCyveZoColors.PrimaryNavigationBorderCyveZoColor.ConvertToColor();
            PrimaryNavigationBorderHoverColor = BrandCyveZoColors.PrimaryNavigationBorderHoverCyveZoColor.ConvertToColor();
            PrimaryNavigationBorderPressedColor = BrandCyveZoColors.PrimaryNavigationBorderPressedCyveZoColor.ConvertToColor();
            PrimaryNavigationBorderCheckedColor = BrandCyveZoColors.PrimaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
            PrimaryNavigationForegroundDisabledColor = BrandCyveZoColors.PrimaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
            SecondaryNavigationBackgroundColor = BrandCyveZoColors.SecondaryNavigationBackgroundCyveZoColor.ConvertToColor();
            SecondaryNavigationBackgroundHoverColor = BrandCyveZoColors.SecondaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
            SecondaryNavigationBackgroundPressedColor = BrandCyveZoColors.SecondaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
            SecondaryNavigationBackgroundCheckedColor = BrandCyveZoColors.SecondaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
            SecondaryNavigationForegroundColor = BrandCyveZoColors.SecondaryNavigationForegroundCyveZoColor.ConvertToColor();
            SecondaryNavigationForegroundHoverColor = BrandCyveZoColors.SecondaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
            SecondaryNavigationForegroundPressedColor = BrandCyveZoColors.SecondaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
            SecondaryNavigationForegroundCheckedColor = BrandCyveZoColors.SecondaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
            SecondaryNavigationBorderColor = BrandCyveZoColors.SecondaryNavigationBorderCyveZoColor.ConvertToColor();
            SecondaryNavigationBorderHoverColor = BrandCyveZoColors.SecondaryNavigationBorderHoverCyveZoColor.ConvertToColor();
            SecondaryNavigationBorderPressedColor = BrandCyveZoColors.SecondaryNavigationBorderPressedCyveZoColor.ConvertToColor();
            SecondaryNavigationBorderCheckedColor = BrandCyveZoColors.SecondaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
            SecondaryNavigationForegroundDisabledColor = BrandCyveZoColors.SecondaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
            TertiaryNavigationBackgroundColor = BrandCyveZoColors.TertiaryNavigationBackgroundCyveZoColor.ConvertToColor();
            TertiaryNavigationBackgroundHoverColor = BrandCyveZoColors.TertiaryNavigationBackgroundHoverCyveZoColor.ConvertToColor();
            TertiaryNavigationBackgroundPressedColor = BrandCyveZoColors.TertiaryNavigationBackgroundPressedCyveZoColor.ConvertToColor();
            TertiaryNavigationBackgroundCheckedColor = BrandCyveZoColors.TertiaryNavigationBackgroundCheckedCyveZoColor.ConvertToColor();
            TertiaryNavigationForegroundColor = BrandCyveZoColors.TertiaryNavigationForegroundCyveZoColor.ConvertToColor();
            TertiaryNavigationForegroundHoverColor = BrandCyveZoColors.TertiaryNavigationForegroundHoverCyveZoColor.ConvertToColor();
            TertiaryNavigationForegroundPressedColor = BrandCyveZoColors.TertiaryNavigationForegroundPressedCyveZoColor.ConvertToColor();
            TertiaryNavigationForegroundCheckedColor = BrandCyveZoColors.TertiaryNavigationForegroundCheckedCyveZoColor.ConvertToColor();
            TertiaryNavigationBorderColor = BrandCyveZoColors.TertiaryNavigationBorderCyveZoColor.ConvertToColor();
            TertiaryNavigationBorderHoverColor = BrandCyveZoColors.TertiaryNavigationBorderHoverCyveZoColor.ConvertToColor();
            TertiaryNavigationBorderPressedColor = BrandCyveZoColors.TertiaryNavigationBorderPressedCyveZoColor.ConvertToColor();
            TertiaryNavigationBorderCheckedColor = BrandCyveZoColors.TertiaryNavigationBorderCheckedCyveZoColor.ConvertToColor();
            TertiaryNavigationForegroundDisabledColor = BrandCyveZoColors.TertiaryNavigationForegroundDisabledCyveZoColor.ConvertToColor();
            PrimarySegmentedBackgroundColor = BrandCyveZoColors.PrimarySegmentedBackgroundCyveZoColor.ConvertToColor();
            PrimarySegmentedBackgroundCheckedColor = BrandCyveZoColors.PrimarySegmentedBackgroundCheckedCyveZoColor.ConvertToColor();
            PrimarySegmentedBackgroundCheckedDisableColor = BrandCyveZoColors.PrimarySegmentedBackgroundCheckedDisabledCyveZoColor.ConvertToColor();
            PrimarySegmentedForegroundColor = BrandCyveZoColors.PrimarySegmentedForegroundCyveZoColor.ConvertToColor();
            PrimarySegmentedForegroundHoverColor = BrandCyveZoColors.PrimarySegmentedForegroundHoverCyveZoColor.ConvertToColor();
            PrimarySegmentedForegroundCheckedColor = BrandCyveZoColors.PrimarySegmentedForegroundCheckedCyveZoColor.ConvertToColor();
            PrimarySegmentedForegroundDisabledColor = BrandCyveZoColors.PrimarySegmentedForegroundDisabledCyveZoColor.ConvertToColor();
            PrimarySegmentedBorderColor = BrandCyveZoColors.PrimarySegmentedBorderCyveZoColor.ConvertToColor();
            PrimarySegmentedBorderCheckedColor = BrandCyveZoColors.PrimarySegmentedBorderCheckedCyveZoColor.ConvertToColor();
            PrimarySegmentedBorderCheckedDisabledColor = BrandCyveZoColors.PrimarySegmentedBorderCheckedDisabledCyveZoColor.ConvertToColor();
        }

    }
}
