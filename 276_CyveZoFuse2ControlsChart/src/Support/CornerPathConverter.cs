/*
 * Maps a corner radius, plus a corner name passed as the converter parameter, to WPF path markup
 * for a quarter-circle wedge at that corner; an unknown name gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    public class CornerPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var radius = (double)value;

            // Zero or negative radii return an empty Geometry object rather than a markup string.
            if (radius <= 0)
            {
                return Geometry.Empty;
            }

            string path;
            switch (parameter.ToString())
            {
                case "TopLeft":
                    // Radius 4 gives "M0,0 L4,0 A4,4 0 0 0 0,4 Z": a line along the top edge, an
                    // arc back to the left edge, then close. The other corners mirror this with
                    // negative offsets, and the bottom corners use sweep flag 1.
                    path = string.Format("M0,0 L{0},0 A{0},{0} 0 0 0 0,{0} Z", radius);
                    break;
                case "TopRight":
                    path = string.Format("M0,0 L0,{0} A{0},{0} 0 0 0 -{0},0Z", radius);
                    break;
                case "BottomLeft":
                    path = string.Format("M0,0 L{0},0 A{0},{0} 0 0 1 0,-{0} Z", radius);
                    break;
                case "BottomRight":
                    path = string.Format("M0,0 L0,-{0} A{0},{0} 0 0 1 -{0},0 Z", radius);
                    break;
                default:
                    path = string.Empty;
                    break;
            }

            return path;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
