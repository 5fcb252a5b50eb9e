using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	/// <summary>
	/// This class converts the original image into a greyscale image which is used as the overlay for all the images.
	/// This way, the images within the overlay can be easily seen through when the overlay is greyed out.
	/// </summary>
	public static class BitmapGrayscaleConverter
	{ 
		/// <summary>
		/// The result keeps the colour image's alpha: the colour brush at 0.6 opacity is used as
		/// the mask, so transparent areas stay transparent and the grey copy comes out partly
		/// see-through.
		/// </summary>
		public static Image ConvertBitmapToGrayscaleImage(BitmapImage colorBitmap)
		{
			ImageBrush b = new ImageBrush(colorBitmap);
			b.Opacity = 0.6;

			FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
			newFormatedBitmapSource.BeginInit();
			newFormatedBitmapSource.Source = colorBitmap;
			// Gray32Float has no alpha channel, which is why the mask is needed.
			newFormatedBitmapSource.DestinationFormat = PixelFormats.Gray32Float;
			newFormatedBitmapSource.EndInit();

			return new Image()
			{
				Source = newFormatedBitmapSource,
				OpacityMask = b
			};
		}
	}
}
