/*
 * Enumeration with three fill choices, Down, None and Up, in the series namespace.
 */
using OxyPlot.Axes;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
    internal enum FillMode
    {
        Down,
        None,
        Up
    }
}
