/*
 * Region name strings for the theming views: two top regions, then a content region and a
 * sub-content region for each of the four areas, font, color, style and image, the same areas as
 * in the navigation names.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public static class ThemingRegionNames
    {
        #region Constants
        public const string THEMING_TOOL_VIEW_REGION = "ThemingToolViewRegion";

        public const string FONT_ADJUSTMENTS_VIEW_REGION = "FontAdjustmentsViewRegion";

        public const string NAVIGATION_CONTENT_REGION = "ThemingNavigationContentRegion";

        /// <summary>
        /// The values add a Theming prefix that the constant names leave out, so use the constants
        /// rather than retyping the names.
        /// </summary>
        public const string FONT_NAVIGATION_CONTENT_REGION = "ThemingFontNavigationContentRegion";

        public const string COLOR_NAVIGATION_CONTENT_REGION = "ThemingColorNavigationContentRegion";

        public const string STYLE_NAVIGATION_CONTENT_REGION = "ThemingStyleNavigationContentRegion";

        public const string IMAGE_NAVIGATION_CONTENT_REGION = "ThemingImageNavigationContentRegion";

        public const string FONT_SUB_NAVIGATION_CONTENT_REGION = "ThemingFontSubNavigationContentRegion";

        public const string COLOR_SUB_NAVIGATION_CONTENT_REGION = "ThemingColorSubNavigationContentRegion";

        public const string STYLE_SUB_NAVIGATION_CONTENT_REGION = "ThemingStyleSubNavigationContentRegion";

        public const string IMAGE_SUB_NAVIGATION_CONTENT_REGION = "ThemingImageSubNavigationContentRegion";
        #endregion
    }
}
