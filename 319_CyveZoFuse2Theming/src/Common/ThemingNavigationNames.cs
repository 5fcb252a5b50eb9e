/*
 * String names of the theming tool's navigation targets; a name must match exactly where it is
 * registered and where it is requested.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public static class ThemingNavigationNames
    {
        #region Constants
        public const string THEMING = "Theming";

        public const string FONT = "Font";

        public const string COLOR = "Color";

        public const string STYLE = "Style";

        public const string IMAGE = "Image";

        /// <summary>
        /// The remaining names are finer targets, grouped by prefix with the areas above.
        /// </summary>
        public const string FONT_SELECTION = "FontSelection";

        public const string FONT_SIZE = "FontSize";

        public const string COLOR_SELECTION = "ColorSelection";

        public const string CORNER_RADIUS = "CornerRadius";

        public const string IMAGE_ICON = "ImageIcon";

        public const string IMAGE_INSTALL = "ImageInstall";

        public const string IMAGE_BRAND = "ImageBrand";
        #endregion
    }
}
