using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse2.Summary.Support
{
    /// <summary>
    /// The drag behaviours' cursor: the dragged element's picture, held at the point the mouse
    /// took it.
    /// </summary>
    public static class CursorHelper
    {
        /// <summary>
        /// A cursor of the element as drawn now, its hot spot at <paramref name="hotSpot"/>; null
        /// for no element or one not laid out yet.
        /// </summary>
        public static Cursor CreateCursor(UIElement element, Point hotSpot)
        {
            if (element == null || element.RenderSize.Width < 1 || element.RenderSize.Height < 1)
            {
                return null;
            }

            // A cursor file holds at most 256 pixels a side.
            int width = (int)Math.Min(256, Math.Ceiling(element.RenderSize.Width));
            int height = (int)Math.Min(256, Math.Ceiling(element.RenderSize.Height));
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var png = new MemoryStream();
            encoder.Save(png);

            // The .cur file: its header, one directory entry (size, hot spot, image size and
            // offset), then the PNG image.
            var cursor = new MemoryStream();
            using (var writer = new BinaryWriter(cursor, System.Text.Encoding.UTF8, true))
            {
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)(width == 256 ? 0 : width));
                writer.Write((byte)(height == 256 ? 0 : height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)Math.Clamp(hotSpot.X, 0, width - 1));
                writer.Write((short)Math.Clamp(hotSpot.Y, 0, height - 1));
                writer.Write((int)png.Length);
                writer.Write(22);
                writer.Write(png.ToArray());
            }
            cursor.Position = 0;
            return new Cursor(cursor);
        }
    }
}
