/*
 * Folder and file name strings for theme icons and images, fixed as static readonly fields.
 * IconPathString extends ImagePathString with a dot-separated segment, and each file name carries
 * its own extension.
 */
namespace CyveZo.Fuse3.Theme
{
    public static class ThemeImages
    {
        public static readonly string ImagePathString = "Images";
        public static readonly string IconPathString = "Images.Icons";

        public static readonly string AccessoryIconString = "AccessoryIcon.ico";
        public static readonly string ApplicationIconString = "ApplicationIcon.ico";
        public static readonly string TitleIconString = "TitleIcon.ico";
        public static readonly string TansparentIconString = "TransparentIcon.ico";
        public static readonly string LogoImageString = "Logo.png";
        public static readonly string NoahImageString = "Noah.bmp";
        public static readonly string SplashScreenImageString = "SplashImage.png";
        public static readonly string TaglineImageString = "Tagline.png";
        public static readonly string BackgroundImageString = "Background.png";
    }
}
