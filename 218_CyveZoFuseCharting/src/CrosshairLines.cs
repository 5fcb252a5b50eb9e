/*
 * Draws a crosshair through one data point as four open line runs: two horizontal runs come in
 * from XMinimum and XMaximum, and two vertical runs come in from YMinimum and YMaximum. Each run
 * stops PointRadius short of the point, which leaves a gap on each side of it.
 * CacheDefiningGeometry reads the dependency properties and the inherited axis bounds and
 * orientations, then builds and freezes one PathGeometry. It stores the result in _PathGeometry,
 * and DefiningGeometry hands that value back.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// The attribute hides the class from code-completion lists, but it stays public and usable
    /// from code and markup.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CrosshairLines : Shape
    {
        #region Overrides

        /// <summary>
        /// Holds the last geometry built by CacheDefiningGeometry. It is null until that method
        /// first runs, and each rebuild replaces it with a new frozen object rather than editing
        /// the old one.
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

        public CrosshairLines()
        {
        }

        #endregion

        #region X (Value)
        /// <summary>
        /// Data-space X of the crosshair point. The NaN default makes CacheDefiningGeometry produce
        /// empty geometry until a real value is set.
        /// </summary>
        public static readonly DependencyProperty XProperty =
                DependencyProperty.Register("X",
                                             typeof(double),
                                             typeof(CrosshairLines),
                                             new FrameworkPropertyMetadata((double)double.NaN,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender));


        public double X
        {
            get
            {
                return (double)GetValue(XProperty);
            }

            set
            {
                SetValue(XProperty, value);
            }
        }

        #endregion X (Value)

        #region Y (Value)
        /// <summary>
        /// Data-space Y of the crosshair point. It defaults to NaN for the same reason as X, so
        /// nothing is drawn until it is set.
        /// </summary>
        public static readonly DependencyProperty YProperty =
                DependencyProperty.Register("Y",
                                             typeof(double),
                                             typeof(CrosshairLines),
                                             new FrameworkPropertyMetadata((double)double.NaN,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender));


        public double Y
        {
            get
            {
                return (double)GetValue(YProperty);
            }

            set
            {
                SetValue(YProperty, value);
            }
        }


        #endregion Y (Value)

        #region PointRadius (Value)
        /// <summary>
        /// Size of the gap left around the point, in remapped coordinates. Its metadata flags
        /// measure and arrange, and coercion keeps it non-negative.
        /// </summary>
        public static readonly DependencyProperty PointRadiusProperty =
                DependencyProperty.Register("PointRadius",
                                             typeof(double),
                                             typeof(CrosshairLines),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsArrange,
                                                   null,
                                                   new CoerceValueCallback(CoercePointRadiusValue)));


        public double PointRadius
        {
            get
            {
                return (double)GetValue(PointRadiusProperty);
            }
            set
            {
                SetValue(PointRadiusProperty, value);
            }
        }

        /// <summary>
        /// A value that IsValid rejects becomes 0, and a negative value is mirrored, so -3 is
        /// stored as 3. Any other value passes through unchanged.
        /// </summary>
        private static object CoercePointRadiusValue(DependencyObject d, object value)
        {
            double pointRadius = (double)value;

            if (!pointRadius.IsValid())
                return 0.0d;

            if (pointRadius < 0)
                return Math.Abs(pointRadius);
            else
                return value;
        }
        #endregion PointRadius (Value)

        #region Shape Geometry Building Methods

        protected override void CacheDefiningGeometry()
        {
            // A NaN in the point, the radius or any of the four axis bounds gives Geometry.Empty.
            // All seven values must be set before anything is drawn.
            if (PointRadius.IsNaN() || X.IsNaN() || Y.IsNaN() || YMinimum.IsNaN() || YMaximum.IsNaN() || XMinimum.IsNaN() || XMaximum.IsNaN())
                _PathGeometry = Geometry.Empty;
            else
            {
                // All four runs go into one geometry so a single stroke draws the whole crosshair.
                // Freezing makes that geometry read-only, which is why every change builds a new
                // one.
                PathFigure xLowerFigure = GetXLowerFigure();
                PathFigure xUpperFigure = GetXUpperFigure();
                PathFigure yLowerFigure = GetYLowerFigure();
                PathFigure yUpperFigure = GetYUpperFigure();
                PathGeometry pgGeometry = new PathGeometry();
                pgGeometry.Figures.Add(xLowerFigure);
                pgGeometry.Figures.Add(xUpperFigure);
                pgGeometry.Figures.Add(yLowerFigure);
                pgGeometry.Figures.Add(yUpperFigure);
                pgGeometry.Freeze();

                _PathGeometry = pgGeometry;
            }

        }

        /// <summary>
        /// Run from the XMinimum end toward the point. The radius is added after RemapPoint, so it
        /// is measured in remapped units, not data units. Example with LeftToRight: the point
        /// remaps to (100, 50) and PointRadius is 4, so this run ends at (96, 50).
        /// </summary>
        private PathFigure GetXLowerFigure()
        {
            Point p1 = RemapPoint(XMinimum, Y);
            Point p2 = RemapPoint(X, Y);

            p2.X += (XOrientation == AxisOrientation.LeftToRight) ? -PointRadius : PointRadius;

            return BuildFigure(p1, p2);
        }

        /// <summary>
        /// Mirror of GetXLowerFigure from the XMaximum end, with the opposite sign. Under
        /// LeftToRight the same point (100, 50) ends this run at (104, 50), which leaves an 8-unit
        /// gap between the two horizontal runs.
        /// </summary>
        private PathFigure GetXUpperFigure()
        {
            Point p1 = RemapPoint(XMaximum, Y);
            Point p2 = RemapPoint(X, Y);

            p2.X += (XOrientation == AxisOrientation.LeftToRight) ? PointRadius : -PointRadius;

            return BuildFigure(p1, p2);
        }

        /// <summary>
        /// Vertical run from YMinimum. Under BottomToTop the end at the point shifts by
        /// +PointRadius in Y, otherwise by -PointRadius, always opposite to GetYUpperFigure, so the
        /// two vertical runs stop on either side of the point.
        /// </summary>
        private PathFigure GetYLowerFigure()
        {
            Point p1 = RemapPoint(X, YMinimum);
            Point p2 = RemapPoint(X, Y);

            p2.Y += (YOrientation == AxisOrientation.BottomToTop) ? PointRadius : -PointRadius; ;

            return BuildFigure(p1, p2);
        }
        private PathFigure GetYUpperFigure()
        {
            Point p1 = RemapPoint(X, YMaximum);
            Point p2 = RemapPoint(X, Y);

            p2.Y += (YOrientation == AxisOrientation.BottomToTop) ? -PointRadius : PointRadius;

            return BuildFigure(p1, p2);
        }

        /// <summary>
        /// Wraps one stroked LineSegment in an open PathFigure that starts at p1, so no closing
        /// edge joins p2 back to p1.
        /// </summary>
        private PathFigure BuildFigure(Point p1, Point p2)
        {
            LineSegment ls = new LineSegment();
            ls.IsStroked = true;
            ls.Point = p2;

            return new PathFigure() { IsClosed = false, StartPoint = p1, Segments = { ls } };
        }

        #endregion

    }
}
