/*
 * Defines the fixed requirements that the theme's images are checked against, plus the format and
 * comparison enums they use. Each static ImageSpecification sets a required ImageType. The Noah
 * and installer specs also set exact pixel sizes, and some set a bit depth, each paired with an
 * Equal comparison. IImaging.ValidateImage takes one of these specs together with a file name.
 */
using CyveZo.Fuse2.Theming.MoveToDLL;

namespace CyveZo.Fuse2.Theming.Common
{
    public static class ImageSpecifications
    {
        /// <summary>
        /// The four icon specs set only ImageType and give no size or bit depth.
        /// </summary>
        public static readonly ImageSpecification TitleIconImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Icon
        };

        public static readonly ImageSpecification AppIconImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Icon
        };

        public static readonly ImageSpecification NoahIconImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Icon
        };

        public static readonly ImageSpecification AccIconImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Icon
        };

        /// <summary>
        /// Logo and splash accept the Any type and set no other limit.
        /// </summary>
        public static readonly ImageSpecification LogoImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Any
        };

        /// <summary>
        /// Requires a BMP of exactly 90 by 40 pixels at 8 bits per pixel; each numeric limit has
        /// its own comparison, and Equal makes it an exact match rather than a bound.
        /// </summary>
        public static readonly ImageSpecification NoahImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Bmp,
            PixelWidth = 90,
            PixelHeight = 40,
            BitsPerPixel = 8,
            PixelWidthComparison = ImageSpecificationComparisons.Equal,
            PixelHeightComparison = ImageSpecificationComparisons.Equal,
            BitsPerPixelComparison = ImageSpecificationComparisons.Equal
        };

        public static readonly ImageSpecification SplashImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Any
        };

        /// <summary>
        /// Banner and welcome share width 499 and differ only in height, 58 and 312; neither sets
        /// BitsPerPixel.
        /// </summary>
        public static readonly ImageSpecification InstallBannerImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Jpeg,
            PixelWidth = 499,
            PixelHeight = 58,
            PixelWidthComparison = ImageSpecificationComparisons.Equal,
            PixelHeightComparison = ImageSpecificationComparisons.Equal
        };

        public static readonly ImageSpecification InstallWelcomeImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Jpeg,
            PixelWidth = 499,
            PixelHeight = 312,
            PixelWidthComparison = ImageSpecificationComparisons.Equal,
            PixelHeightComparison = ImageSpecificationComparisons.Equal
        };

        /// <summary>
        /// Requires a GIF of exactly 163 by 300 pixels at 8 bits per pixel.
        /// </summary>
        public static readonly ImageSpecification InstallSetupImageSpecification = new()
        {
            ImageType = ImageSpecificationTypes.Gif,
            PixelWidth = 163,
            PixelHeight = 300,
            BitsPerPixel = 8,
            PixelWidthComparison = ImageSpecificationComparisons.Equal,
            PixelHeightComparison = ImageSpecificationComparisons.Equal,
            BitsPerPixelComparison = ImageSpecificationComparisons.Equal
        };
    }
}

/// <summary>
/// Declared outside any namespace, so it sits in the global namespace and needs no using directive.
/// </summary>
public enum ImageSpecificationTypes
{
    Bmp,

    Gif,

    Icon,

    Jpeg,

    Png,

    Tiff,

    Wmp,

    Any
}

/// <summary>
/// Sets the relation each numeric limit in an ImageSpecification must meet; the specs above use
/// only Equal.
/// </summary>
public enum ImageSpecificationComparisons
{
    None,

    LessThan,

    LessThanOrEqual,

    Equal,

    GreaterThan,

    GreaterThanOrEqual
}
