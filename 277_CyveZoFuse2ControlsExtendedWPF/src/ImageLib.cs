/*
 * Converts between WPF bitmaps, byte arrays, image files and rendered visuals. Loaded images use
 * OnLoad caching and are frozen, so the file or stream is not needed afterwards and the result can
 * cross threads. CompressBitmap reads the file once to learn its size. It then decodes the file
 * again through CreateBitmapSource at a size that keeps the aspect ratio.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public static class ImageLib
    {
        /// <summary>
        /// Always encodes as GIF, whatever the source format, so colours are reduced to a GIF
        /// palette.
        /// </summary>
        public static byte[] ToByteArray(this BitmapSource image)
        {
            byte[] bytes = null;
            var encoder = new GifBitmapEncoder
            {
                Frames = { BitmapFrame.Create(image) }
            };
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                bytes = ms.ToArray();
            }

            return bytes;
        }

        public static BitmapSource ToBitmapSource(this byte[] imageByteArray)
        {
            // An empty array gives null rather than a decode error.
            if (imageByteArray.Length == 0)
                return null;
            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.StreamSource = new MemoryStream(imageByteArray);
            imageSource.EndInit();
            imageSource.Freeze();
            return imageSource;
        }

        public static async Task<BitmapSource> CompressBitmap(string imagePath, int targetSize)
        {
            var photoBytes = await File.ReadAllBytesAsync(imagePath);
            using var photoStream = new MemoryStream(photoBytes);

            // The frame is used only for its dimensions; the pixels are decoded again from the
            // path below.
            var photoDecoder = ReadBitmapFrame(photoStream);

            // Compute the scale to resize proportionally
            int targetWidth;
            int targetHeight;
            // A square image takes the else branch and both sides become targetSize. Images
            // smaller than targetSize are scaled up as well.
            if (photoDecoder.Width > photoDecoder.Height)
            {
                // image is wider than height
                targetWidth = targetSize;
                targetHeight = (int)(photoDecoder.Height * targetSize / photoDecoder.Width);
            }
            else
            {
                // image is taller than width
                targetWidth = (int)(photoDecoder.Width * targetSize / photoDecoder.Height);
                targetHeight = targetSize;
            }

            return CreateBitmapSource(imagePath, targetWidth, targetHeight);
        }

        public static BitmapSource CreateBitmapSource(string imagePath, int width = 0, int height = 0)
        {
            if(string.IsNullOrWhiteSpace(imagePath))
            {
                return null;
            }

            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            // The Uri constructor needs an absolute path and throws on a relative one.
            imageSource.UriSource = new Uri(imagePath);
            // Both decode sizes must be positive to apply. Setting both fixes the output exactly,
            // which is why CompressBitmap computes the proportional pair itself.
            if(width > 0 && height > 0)
            {
                imageSource.DecodePixelWidth = width;
                imageSource.DecodePixelHeight = height;
            }

            imageSource.EndInit();
            imageSource.Freeze();

            return imageSource;
        }

        public static BitmapSource ToBitmapSource(this System.Windows.Media.Visual visual, uint dpi = 96)
        {
            var bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(visual);

            // Bounds are in 96 dpi units, so a 200 by 100 visual at 192 dpi gives a 400 by 200
            // pixel bitmap.
            var pixelWidth = (int)(bounds.Width * (dpi / 96.0));
            var pixelHeight = (int)(bounds.Height * (dpi / 96.0));

            var target = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi, dpi, System.Windows.Media.PixelFormats.Pbgra32);

            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                var visualBrush = new System.Windows.Media.VisualBrush(visual);

                // The brush is drawn into a rectangle at the origin, so the content lands at the
                // bitmap's top-left corner even when its bounds start elsewhere.
                context.DrawRectangle(visualBrush, null, new System.Windows.Rect(new System.Windows.Point(), bounds.Size));
            }

            target.Render(drawingVisual);
            target.Freeze();

            return target;
        }

        private static BitmapFrame ReadBitmapFrame(MemoryStream photoStream)
        {
            // Only the first frame is returned, so a multi-frame file reports its first image's
            // size.
            var photoDecoder = BitmapDecoder.Create(photoStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return photoDecoder.Frames[0];
        }
    }
}
