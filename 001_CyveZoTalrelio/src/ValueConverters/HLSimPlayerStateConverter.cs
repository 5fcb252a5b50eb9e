using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using CyveZo.Fuse.Library.HLSimPlayer;

namespace CyveZo.Talrelio.ValueConverters
{
    /// <summary>
    /// The simulator's play button image from the player's state: a pause sign while it plays, a
    /// play sign otherwise.
    /// </summary>
    public class HLSimPlayerStateConverter : IValueConverter
    {
        private static readonly ImageSource PlayImage = Glyph("M 0,0 L 8,5 L 0,10 Z");
        private static readonly ImageSource PauseImage = Glyph("M 0,0 H 3 V 10 H 0 Z M 5,0 H 8 V 10 H 5 Z");

        private static ImageSource Glyph(string path)
        {
            DrawingImage image = new DrawingImage(new GeometryDrawing(Brushes.Black, null, Geometry.Parse(path)));
            image.Freeze();
            return image;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is HLSimPlayer.States state && state == HLSimPlayer.States.Playing ? PauseImage : PlayImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
