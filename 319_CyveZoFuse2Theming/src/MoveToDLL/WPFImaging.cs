/*
 * Checks whether an image file on disk meets an ImageSpecification. The file is decoded, and the
 * decoder's type and the first frame's height, width and bits per pixel must all pass. A missing
 * file, a file with no frames, or any exception while decoding gives false. A null specification
 * accepts any image that decodes with at least one frame.
 */
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse2.Theming.MoveToDLL
{
    public class WPFImaging : IImaging
    {
        public bool ValidateImage(string fileName, ImageSpecification imageSpecification)
        {
            bool isValid = false;

            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // PreservePixelFormat keeps the file's stored pixel format, so
                        // BitsPerPixel describes the file itself. The frames are read inside the
                        // using block while the stream is still open.
                        BitmapDecoder decoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        if (decoder.Frames.Count > 0)
                        {
                            if (imageSpecification != null)
                            {
                                // Only the first frame is measured, so other frames of multi-frame
                                // icons, GIFs or TIFFs are not checked.
                                var frame = decoder.Frames[0];

                                // && short-circuits, so the first check that fails decides the
                                // result.
                                isValid = ValidateImageType(decoder, imageSpecification.ImageType)
                                    && ValidateValue(frame.PixelHeight, imageSpecification.PixelHeight, imageSpecification.PixelHeightComparison)
                                    && ValidateValue(frame.PixelWidth, imageSpecification.PixelWidth, imageSpecification.PixelWidthComparison)
                                    && ValidateValue(frame.Format.BitsPerPixel, imageSpecification.BitsPerPixel, imageSpecification.BitsPerPixelComparison);
                            }
                            else
                            {
                                isValid = true;
                            }
                        }
                    }
                }
                catch
                {
                    // Do nothing!
                }
            }

            return isValid;
        }

        public bool ValidateImageType(BitmapDecoder decoder, ImageSpecificationTypes imageSpecificationType)
        {
            bool result = false;

            if (decoder != null)
            {
                // A null decoder, or an enum value not listed here, gives false.
                switch (imageSpecificationType)
                {
                    case ImageSpecificationTypes.Bmp:   { result = decoder is BmpBitmapDecoder; break; }
                    case ImageSpecificationTypes.Gif:   { result = decoder is GifBitmapDecoder; break; }
                    case ImageSpecificationTypes.Icon:  { result = decoder is IconBitmapDecoder; break; }
                    case ImageSpecificationTypes.Jpeg:  { result = decoder is JpegBitmapDecoder; break; }
                    case ImageSpecificationTypes.Png:   { result = decoder is PngBitmapDecoder; break; }
                    case ImageSpecificationTypes.Tiff:  { result = decoder is TiffBitmapDecoder; break; }
                    case ImageSpecificationTypes.Wmp:   { result = decoder is WmpBitmapDecoder; break; }
                    case ImageSpecificationTypes.Any:   { result = true; break; }
                }
            }

            return result;
        }

        public bool ValidateValue(int actualValue, int comparisonValue, ImageSpecificationComparisons imageSpecificationComparison)
        {
            bool result = false;

            // The specification value stands on the left. LessThan means spec < actual, so the
            // image must be larger. For example, a target of 32 with LessThan passes a height of
            // 48 and fails 32. An unlisted enum value gives false.
            switch (imageSpecificationComparison)
            {
                case ImageSpecificationComparisons.None:                { result = true; break; }
                case ImageSpecificationComparisons.LessThan:            { result = comparisonValue < actualValue; break; }
                case ImageSpecificationComparisons.LessThanOrEqual:     { result = comparisonValue <= actualValue; break; }
                case ImageSpecificationComparisons.Equal:               { result = comparisonValue == actualValue; break; }
                case ImageSpecificationComparisons.GreaterThan:         { result = comparisonValue > actualValue; break; }
                case ImageSpecificationComparisons.GreaterThanOrEqual:  { result = comparisonValue >= actualValue; break; }
            }

            return result;
        }
    }
}
