/*
 * A content container for one series item that uses its own default style and is left out of Tab
 * navigation unless an instance sets IsTabStop back to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.Charting
{
    public class SeriesItem : ContentControl
    {
        static SeriesItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SeriesItem),
                new FrameworkPropertyMetadata(typeof(SeriesItem)));

            Control.IsTabStopProperty.OverrideMetadata(
                typeof(SeriesItem),
                new FrameworkPropertyMetadata(false));
        }
    }
}
