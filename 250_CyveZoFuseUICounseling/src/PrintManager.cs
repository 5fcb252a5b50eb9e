using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Fuse.UI.Counseling
{
    /// <summary>
    /// Prints a counseling print-preview page and builds the pictures such a page shows: an asset's image with
    /// the drawing made on it, or a snapshot of a page already shown.
    /// </summary>
    public class PrintManager
    {
        /// <summary>
        /// Asks for a printer and prints the page on it, scaled to the printable area; a cancelled
        /// dialog prints nothing.
        /// </summary>
        public void Print(FrameworkElement page)
        {
            var dialog = new PrintDialog();
            if (page == null || dialog.ShowDialog() != true)
            {
                return;
            }

            var size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            page.Measure(size);
            page.Arrange(new Rect(size));
            dialog.PrintVisual(page, page.Name);
        }

        /// <summary>
        /// The image (none when its file is missing) with the strokes drawn on it laid over it.
        /// </summary>
        public Viewbox GetImageViewbox(string imagePath, DrawingCanvas drawing)
        {
            var grid = new Grid();

            if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                grid.Children.Add(new Image { Source = new BitmapImage(new System.Uri(Path.GetFullPath(imagePath))), Stretch = Stretch.Uniform });
            }

            if (drawing != null)
            {
                grid.Children.Add(new InkCanvas { Strokes = drawing.Strokes.Clone(), Background = Brushes.Transparent, IsHitTestVisible = false });
            }

            return new Viewbox { Stretch = Stretch.Uniform, Child = grid };
        }

        /// <summary>
        /// A still copy of what the viewbox shows now; empty when it has not been laid out yet.
        /// </summary>
        public Viewbox GetImageViewbox(Viewbox shown)
        {
            var copy = new Viewbox { Stretch = Stretch.Uniform };

            if (shown != null && shown.ActualWidth > 0 && shown.ActualHeight > 0)
            {
                var bitmap = new RenderTargetBitmap((int)shown.ActualWidth, (int)shown.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(shown);
                copy.Child = new Image { Source = bitmap, Stretch = Stretch.Uniform };
            }

            return copy;
        }
    }
}
