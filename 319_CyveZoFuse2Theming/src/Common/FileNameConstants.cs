/*
 * Names of the configuration file, the generated source and XAML files, the theme assembly, image
 * base names and folder names.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public static class FileNameConstants
    {
        public const string ARCHIVE_TEMP_PATH = "ZqThemeTemp";

        /// <summary>
        /// A .NET custom DateTime format: hh is a 12-hour clock, so tt adds the AM/PM designator to
        /// keep morning and evening stamps apart, and no colons appear, since colons are not
        /// allowed in Windows file names.
        /// </summary>
        public const string ARCHIVE_TEMP_PATH_FORMAT = @"yyyy-MM-dd_hh-mm-ss-tt";

        public const string CONFIGURATION = "ThemingConfiguration.xml";

        /// <summary>
        /// These three file names match the class names written by the templates in
        /// CSharpTemplateConstants, e.g. BrandCyveZoColors.cs holds class BrandCyveZoColors.
        /// </summary>
        public const string COLORS = "BrandCyveZoColors.cs";

        public const string BRUSHES = "Brushes.xaml";

        public const string CORNER_RADII = "BrandCyveZoCornerRadii.cs";

        public const string FONTS = "BrandStringFonts.cs";

        public const string FONT_SIZES = "FontSizes.xaml";

        public const string THEME_ASSEMBLY = "CyveZo.Fuse3.Theme.WPF";

        /// <summary>
        /// Image base names carry no extension.
        /// </summary>
        public const string SPLASH = "SplashImage";

        public const string TITLE_ICON = "TitleIcon";

        public const string APP_ICON = "ApplicationIcon";

        public const string NOAH_ICON = "TransparentIcon";

        public const string ACC_ICON = "AccessoryIcon";

        public const string LOGO = "Logo";

        public const string INSTALL_BANNER = "banner";

        public const string INSTALL_BANNER_MIRROR = "banner_mirror";

        public const string INSTALL_WELCOME = "welcome";

        public const string INSTALL_WELCOME_MIRROR = "welcome_mirror";

        public const string INSTALL_SETUP = "setup";

        public const string NOAH = "Noah";

        /// <summary>
        /// Folder names, not file names.
        /// </summary>
        public const string FONTS_PATH = "Fonts";

        public const string IMAGES_PATH = "Images";

        public const string IMAGES_ICON_PATH = "Icons";

        public const string IMAGES_INSTALL_PATH = "Install";

        public const string THEMES_PATH = "Themes";
    }
}
