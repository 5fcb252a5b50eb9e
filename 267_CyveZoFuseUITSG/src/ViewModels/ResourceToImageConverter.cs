using System;
using System.Diagnostics;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse.UI.TSG.ViewModels
{
    /// <summary>
    /// Converts Resource Image into image objects.
    /// </summary>
    [ValueConversion(typeof(ImageSource), typeof(string))]
    public class ResourceToImageConverter : IValueConverter
    {
        /// <summary>
        /// Beach Surf Bitmap Image
        /// </summary>
        public BitmapImage ImgBeachSurf
        {
            get;
            set;
        }
        /// <summary>
        /// Breaking Waves Bitmap Image
        /// </summary>
        public BitmapImage ImgBreakingWaves
        {
            get;
            set;
        }
        /// <summary>
        /// Calming Waves Bitmap Image
        /// </summary>
        public BitmapImage ImgCalmingWaves
        {
            get;
            set;
        }
        /// <summary>
        /// Ocean Bitmap Image
        /// </summary>
        public BitmapImage ImgOcean
        {
            get;
            set;
        }
        /// <summary>
        /// Shoreline Bitmap Image
        /// </summary>
        public BitmapImage ImgShoreline
        {
            get;
            set;
        }
        /// <summary>
        /// Water Creek Bitmap Image
        /// </summary>
        public BitmapImage ImgWaterCreek
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the converted image object.
        /// </summary>
        /// <param name="value">input value</param>
        /// <param name="targetType">type</param>
        /// <param name="parameter">parameter object</param>
        /// <param name="culture">culture info</param>
        /// <returns>converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or blank input gives the empty placeholder image instead of no image.
            if (value == null)
            {
                return InitImageDefault();
            }

            string strVal = value.ToString();
            if (string.IsNullOrWhiteSpace(strVal))
            {
                return InitImageDefault();
            }

            ImageSource img = InitSoundImage(strVal);

            return img;
        }

        /// <summary>
        /// Initalizes the Bitmap Image
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>image</returns>
        private ImageSource InitSoundImage(string ID)
        {
            try
            {
                BitmapImage img;
                // Each known ID maps to one image property; an unassigned property falls back to
                // the placeholder.
                switch (ID)
                {
                    case "8614":
                        img = this.ImgBreakingWaves;
                        break;
                    case "8615":
                        img = this.ImgWaterCreek;
                        break;
                    case "8616":
                        img = this.ImgCalmingWaves;
                        break;
                    case "8617":
                        img = this.ImgBeachSurf;
                        break;
                    case "8618":
                        img = this.ImgShoreline;
                        break;
                    case "8619":
                        img = this.ImgOcean;
                        break;
                    default:
                        // An unknown ID fails a Trace assertion and still returns the placeholder,
                        // so release builds keep running.
                        Trace.Assert(false, ID + " invalid ID; failed to generate image file name");
                        return InitImageDefault();
                }
                if (img == null)
                {
                    return InitImageDefault();
                }
                return img;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to load image" + Environment.NewLine + e.ToString());
                return InitImageDefault();
            }
        }

        /// <summary>
        /// Generates a default Image when the requested file has not been loaded of cannot be found.
        /// </summary>
        /// <returns>Image that should have no content.</returns>
        private ImageSource InitImageDefault()
        {
            // Width 88 at one bit per pixel gives a stride of 88 / 8 = 11 bytes, and a buffer of
            // 88 * 11 = 968 bytes.
            int width = 88;
            int height = width;
            int stride = width / 8;

            // The pixels are all zero, so every pixel uses palette entry 0 (Red) and the
            // placeholder comes out as an 88 by 88 red square.
            byte[] pixels = new byte[height * stride];

            // Try creating a new image with a custom palette.
            List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();
            colors.Add(System.Windows.Media.Colors.Red);
            BitmapPalette myPalette = new BitmapPalette(colors);

            // Creates a new empty image with the pre-defined palette
            BitmapSource image = BitmapSource.Create(
                width,
                height,
                96,
                96,
                PixelFormats.Indexed1,
                myPalette,
                pixels,
                stride);
            return image;
        }

        /// <summary>
        /// Method to convert back to the original object.
        /// </summary>
        /// <param name="value">input value</param>
        /// <param name="targetType">type</param>
        /// <param name="parameter">parameter object</param>
        /// <param name="culture">culture info</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
