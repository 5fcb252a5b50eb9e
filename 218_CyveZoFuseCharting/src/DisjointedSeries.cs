using System.Windows;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// A <see cref="LineSeries"/> whose line (a <see cref="DisjointedPolyline"/>) breaks at each point
    /// that is not connected (<see cref="SeriesPoint.IsConnected"/>): such a point gives a NaN point.
    /// </summary>
    public class DisjointedSeries : LineSeries
    {
        static DisjointedSeries()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisjointedSeries), new FrameworkPropertyMetadata(typeof(DisjointedSeries)));
        }

        protected override Point GetPoint(object item, DependencyObject container)
        {
            var point = item as SeriesPoint;
            return (point != null && !point.IsConnected) ? new Point(double.NaN, double.NaN) : base.GetPoint(item, container);
        }
    }
}
