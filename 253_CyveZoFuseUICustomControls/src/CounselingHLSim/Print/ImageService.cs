/*
 * Renders a visual into a fixed-size 32-bit bitmap at 96 dpi. The visual is painted through a
 * VisualBrush onto a DrawingVisual, and the bitmap is returned inside an Image that has already
 * been measured and arranged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
	public class ImageService
	{
		#region fields
		const int dpiX = 96;
		const int dpiY = 96;
		#endregion

		#region public methods
		public static Image GetScreenShot(Visual visualControl, int desiredWidth, int desiredHeight)
		{
			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(desiredWidth, desiredHeight, dpiX, dpiY, PixelFormats.Pbgra32);

			DrawingVisual drawingVisual = new DrawingVisual();

			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				VisualBrush visualBrush = new VisualBrush(visualControl);
				Size renderingSize = new Size(desiredWidth, desiredHeight);
				// The rectangle starts at the origin and is exactly the requested size, so the
				// brush content fills the whole bitmap.
				drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), renderingSize));
			}

			Image imageContorl = new Image();
			imageContorl.Source = renderTargetBitmap;
			renderTargetBitmap.Render(drawingVisual);

			// Measure and Arrange give the Image a layout size even though it is not in a visual
			// tree.
			imageContorl.Measure(new Size(desiredWidth, desiredHeight));
			imageContorl.Arrange(new Rect(new Point(0, 0), imageContorl.DesiredSize));

			return imageContorl;
		}
		#endregion
	}
}
