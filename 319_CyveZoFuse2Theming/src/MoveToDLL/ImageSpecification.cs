/*
 * Holds the constraints WPFImaging.ValidateImage checks a file against: a required decoder type
 * and, for pixel height, pixel width and bits per pixel, a target value and how to compare it.
 * Each of the three values is compared on its own.
 */
namespace CyveZo.Fuse2.Theming.MoveToDLL
{
    public class ImageSpecification
    {
        public ImageSpecificationTypes ImageType { get; set; }
        public int PixelHeight { get; set; }
        public int PixelWidth { get; set; }
        public int BitsPerPixel { get; set; }
        public ImageSpecificationComparisons PixelHeightComparison { get; set; }
        public ImageSpecificationComparisons PixelWidthComparison { get; set; }
        public ImageSpecificationComparisons BitsPerPixelComparison { get; set; }

        public ImageSpecification()
        {
            // These defaults accept any decodable image. Any matches every decoder and None passes
            // every value, so the int.MaxValue targets only matter once a comparison is set.
            ImageType = ImageSpecificationTypes.Any;
            PixelHeight = int.MaxValue;
            PixelWidth = int.MaxValue;
            BitsPerPixel = int.MaxValue;
            PixelHeightComparison = ImageSpecificationComparisons.None;
            PixelWidthComparison = ImageSpecificationComparisons.None;
            BitsPerPixelComparison = ImageSpecificationComparisons.None;
        }
    }
}
