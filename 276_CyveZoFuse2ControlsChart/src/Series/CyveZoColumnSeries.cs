/*
 * Bar series subclass for OxyPlot that only records a left or right Direction given at
 * construction, with no rendering changes.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Support;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
    internal class CyvezoColumnSeries : BarSeries
    {
        private const double _Margin = 3.0;

        internal Direction Direction { get; private set; }

        internal CyvezoColumnSeries(Direction direction)
        {
            Direction = direction;
        }
    }
}
