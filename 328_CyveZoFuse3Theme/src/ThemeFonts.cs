/*
 * Folder name and file names for the regular, medium and light font files, as fixed static
 * readonly strings.
 */
namespace CyveZo.Fuse3.Theme
{
    public static class ThemeFonts
    {
        #region Fields

        public static readonly string FontsPathString = "Fonts";
        public static readonly string RegularFontString = "RegularFont.ttf";
        public static readonly string MediumFontString = "MediumFont.ttf";
        public static readonly string LightFontString = "LightFont.ttf";

        #endregion
    }
}
