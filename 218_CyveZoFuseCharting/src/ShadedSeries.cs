/*
 * Builds the point list for a line series and closes it into a shaded area against one edge of the
 * series' range. MakePoints reads each item container's canvas position, replaces NaN coordinates
 * with 0, and then hands the points to one of four helpers chosen by ShadeDirection. Each helper
 * sorts the points along one axis and adds a corner point at each end on the chosen boundary
 * value, so the outline runs back along that boundary. The result goes to the inherited SetPoints.
 * Changing ShadeDirection or Fill re-arranges the parent through the property metadata.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    public class ShadedSeries : LineSeries
    {
        /// <summary>
        /// Selects the boundary the shape is closed against and defaults to YMaximum.
        /// </summary>
        public static readonly DependencyProperty ShadeDirectionProperty;
        public static readonly DependencyProperty FillProperty;

        static ShadedSeries()
        {
            ShadeDirectionProperty = DependencyProperty.Register("ShadeDirection", typeof(ShadeDirection), typeof(ShadedSeries), new FrameworkPropertyMetadata(ShadeDirection.YMaximum, FrameworkPropertyMetadataOptions.AffectsParentArrange));
            // Fill defaults to null, so no brush is set unless a style or the caller supplies one.
            FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ShadedSeries), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));
            // Makes the theme look up a style keyed by ShadedSeries rather than the LineSeries
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShadedSeries), new FrameworkPropertyMetadata(typeof(ShadedSeries)));
        }

        public ShadedSeries()
        {
        }

        public ShadeDirection ShadeDirection
        {
            get { return (ShadeDirection)GetValue(ShadeDirectionProperty); }
            set { SetValue(ShadeDirectionProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        protected override void MakePoints()
        {
            PointCollection points = new PointCollection();

            foreach (object item in Items)
            {
                // Items whose container has not been generated yet add no point, so there can be
                // fewer points than items.
                DependencyObject container = ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    double x = ChartCanvas.GetX(container);
                    double y = ChartCanvas.GetY(container);

                    // A NaN position becomes 0, so an unplaced container gives a vertex at the
                    // canvas origin.
                    x = Extensions.IsNaN(x) ? 0 : x;
                    y = Extensions.IsNaN(y) ? 0 : y;

                    points.Add(new Point(x, y));
                }
            }

            // A value that matches no case leaves the points in item order, with no closing
            // corners.
            switch (ShadeDirection)
            {
                case ShadeDirection.YMinimum:
                    points = GetYMinimumPoints(points);
                    break;
                case ShadeDirection.YMaximum:
                    points = GetYMaximumPoints(points);
                    break;
                case ShadeDirection.XMinimum:
                    points = GetXMinimumPoints(points);
                    break;
                case ShadeDirection.XMaximum:
                    points = GetXMaximumPoints(points);
                    break;
            }

            if (points != null)
            {
                SetPoints(points);
            }
        }

        private PointCollection GetYMinimumPoints(PointCollection points)
        {
            return GetYAdjustedPoints(points, YMinimum);
        }

        private PointCollection GetYMaximumPoints(PointCollection points)
        {
            return GetYAdjustedPoints(points, YMaximum);
        }

        private PointCollection GetXMinimumPoints(PointCollection points)
        {
            return GetXAdjustedPoints(points, XMinimum);
        }

        private PointCollection GetXMaximumPoints(PointCollection points)
        {
            return GetXAdjustedPoints(points, XMaximum);
        }

        /// <summary>
        /// Sorts by X and brackets the run with (minX, yValue) and (maxX, yValue). For example,
        /// (3,5),(1,2) with yValue 10 becomes (1,10),(1,2),(3,5),(3,10). An empty collection is
        /// returned unchanged.
        /// </summary>
        private PointCollection GetYAdjustedPoints(PointCollection points, double yValue)
        {
            if (points == null || points.Count < 1)
            {
                return points;
            }

            PointCollection newPoints = new PointCollection();

            // OrderBy is a stable sort, so points with equal X keep their item order. The query is
            // enumerated again by First, Last and the loop.
            var sortedPoints = points.OrderBy(p => p.X);
            double minX = sortedPoints.First().X;
            double maxX = sortedPoints.Last().X;

            Point extraPoint1 = new Point(minX, yValue);
            Point extraPoint2 = new Point(maxX, yValue);

            newPoints.Add(extraPoint1);
            foreach (Point point in sortedPoints)
            {
                newPoints.Add(point);
            }
            newPoints.Add(extraPoint2);

            return newPoints;
        }

        /// <summary>
        /// Mirrors GetYAdjustedPoints with the axes swapped: the points are sorted by Y and closed
        /// at (xValue, minY) and (xValue, maxY).
        /// </summary>
        private PointCollection GetXAdjustedPoints(PointCollection points, double xValue)
        {
            if (points == null || points.Count < 1)
            {
                return points;
            }

            PointCollection newPoints = new PointCollection();

            var sortedPoints = points.OrderBy(p => p.Y);
            double minY = sortedPoints.First().Y;
            double maxY = sortedPoints.Last().Y;

            Point extraPoint1 = new Point(xValue, minY);
            Point extraPoint2 = new Point(xValue, maxY);

            newPoints.Add(extraPoint1);
            foreach (Point point in sortedPoints)
            {
                newPoints.Add(point);
            }
            newPoints.Add(extraPoint2);

            return newPoints;
        }
    }
}
