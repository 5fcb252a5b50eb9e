/*
 * Draws parallel grid lines, one for each value in Positions, across the inherited axis range in
 * the other direction. With Vertical orientation each value is an X, and its line runs from
 * YMinimum to YMaximum. With Horizontal orientation each value is a Y, and its line runs from
 * XMinimum to XMaximum. CacheDefiningGeometry passes both ends through RemapPoint, adds one figure
 * per value, freezes the PathGeometry and caches it for DefiningGeometry.
 */
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;

namespace CyveZo.Fuse.Charting
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class Gridlines : Shape
    {
        #region Overrides

        /// <summary>
        /// Null until CacheDefiningGeometry first runs. Each rebuild then replaces it with a new
        /// frozen geometry.
        /// </summary>
        private Geometry _PathGeometry;
        protected override Geometry DefiningGeometry
        {
            get
            {
                return _PathGeometry;
            }
        }        
        #endregion

        #region Constructor
        public Gridlines()
        {
            // Snapping rendering to device pixels keeps thin lines sharp instead of spreading them
            // across two pixel rows.
            this.SnapsToDevicePixels = true;
        }
        #endregion

        #region Orientation (Value)
        /// <summary>
        /// Defaults to Vertical, which treats each value in Positions as an X coordinate.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
                        DependencyProperty.Register("Orientation",
                                                     typeof(Orientation),
                                                     typeof(Gridlines),
                                                     new FrameworkPropertyMetadata(Orientation.Vertical,
                                                     FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                     FrameworkPropertyMetadataOptions.AffectsRender));
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }
        #endregion Orientation (Value)

        #region Positions (Value)
        /// <summary>
        /// Empty frozen default shared by all instances, so no lines are drawn until a collection
        /// is supplied.
        /// </summary>
        public static readonly DependencyProperty PositionsProperty =
                    DependencyProperty.Register("Positions",
                                                 typeof(DoubleCollection),
                                                 typeof(Gridlines),
                                                 new FrameworkPropertyMetadata(GetFrozenDoubleCollection(),
                                                       FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                       FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Returns a new, empty, Frozen DoubleCollection.
        /// </summary>
        /// <returns></returns>
        static private DoubleCollection GetFrozenDoubleCollection()
        {
            DoubleCollection returnValue = new DoubleCollection();
            returnValue.Freeze();
            return returnValue;
        }

        public DoubleCollection Positions
        {
            get
            {
                return (DoubleCollection)GetValue(PositionsProperty);
            }

            set
            {
                SetValue(PositionsProperty, value);
            }
        }
        #endregion Positions (Value)

        #region Shape Geometry Building Methods

        protected override void CacheDefiningGeometry()
        {
            // Only a null collection gives Geometry.Empty. An empty collection gives a
            // PathGeometry with no figures.
            if(Positions == null)
            {
                _PathGeometry = Geometry.Empty;
                return;
            }

            PathGeometry returnGeometry = new PathGeometry();

            // Use FillRule specified in Style to determine style of filled regions in geometry.			
            returnGeometry.FillRule = FillRule.EvenOdd;

            foreach (double value in Positions)
            {
                Point startPoint;
                Point endPoint;

                // A NaN position or a NaN bound is replaced by 0, so a line is still built.
                // Example with Vertical: value 2.5, YMinimum 0 and YMaximum 10 give
                // RemapPoint(2.5, 0) to RemapPoint(2.5, 10), and a NaN value would put the line at
                // 0.
                if (Orientation == Orientation.Vertical)
                {
                    double XMin = (value.IsNaN()) ? 0 : value;
                    double YMin = (YMinimum.IsNaN()) ? 0 : YMinimum;
                    double XMax = (value.IsNaN()) ? 0 : value;
                    double YMax = (YMaximum.IsNaN()) ? 0 : YMaximum;

                     startPoint = RemapPoint(XMin, YMin);
                    endPoint = RemapPoint(XMax, YMax);
                }
                else
                {
                    double XMin = (XMinimum.IsNaN()) ? 0 : XMinimum;
                    double YMin = (value.IsNaN()) ? 0 : value;
                    double XMax = (XMaximum.IsNaN()) ? 0 : XMaximum;
                    double YMax = (value.IsNaN()) ? 0 : value;

                     startPoint = RemapPoint(XMin, YMin);
                    endPoint = RemapPoint(XMax, YMax);
                }

                // GetFigure may return an empty figure, but it is still added, so the number of
                // figures always equals the number of positions.
                PathFigure pathFigure = GetFigure(startPoint, endPoint);

                // Move to geometry
                returnGeometry.Figures.Add(pathFigure);
            }
        
            // Freeze the geometry for performance benefits
            returnGeometry.Freeze();

            _PathGeometry = returnGeometry;
        }

        /// <summary>
        /// Returns an empty figure when either remapped end has a NaN coordinate or both ends are
        /// equal. Otherwise it returns one stroked line from start to end.
        /// </summary>
        private PathFigure GetFigure(Point startPoint, Point endPoint)
        {
            PathFigure pathFigure = new PathFigure();

            if (startPoint.X.IsNaN() || startPoint.Y.IsNaN() || endPoint.X.IsNaN() || endPoint.Y.IsNaN())
                return pathFigure;

            if (startPoint == endPoint)
                return pathFigure;

            return new PathFigure()
            {
                IsClosed = false,
                StartPoint = startPoint,
                Segments = { new LineSegment(endPoint, true) }
            };
        }

        #endregion

    }
}
