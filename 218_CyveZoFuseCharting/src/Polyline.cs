using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// Displays a series of connected line segments
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class Polyline : Shape
    {
        /// <summary>
        /// Identifies the Points dependency property.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points",
            typeof(PointCollection),
            typeof(Polyline),
            new FrameworkPropertyMetadata(
               GetFrozenPointCollection(),
               FrameworkPropertyMetadataOptions.AffectsMeasure |
               FrameworkPropertyMetadataOptions.AffectsRender));

 

        /// <summary>
        /// FillRule of the geometry built from the points; validated to EvenOdd or Nonzero, and
        /// changing it re-measures and re-renders the shape.
        /// </summary>
        public static readonly DependencyProperty FillRuleProperty = DependencyProperty.Register(
            "FillRule",
            typeof(FillRule),
            typeof(Polyline),
            new FrameworkPropertyMetadata(
                FillRule.EvenOdd,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender),
                    new ValidateValueCallback(IsFillRuleValid));

        /// <summary>
        /// The cached geometry of this shape
        /// </summary>
        private Geometry _PolylineGeometry;

        #region Constructors

        /// <summary>
        /// Creates a new Polyline.
        /// </summary>
        public Polyline()
        {
        }

        /// <summary>
        /// Gets the cached Geometry instance that represents the Polyline.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Set only by CacheDefiningGeometry; the base Shape class is expected to call that
                // before reading this.
                return (_PolylineGeometry);
            }
        }
        /// <summary>
        /// Gets or sets a collection that contains the vertex points of the Polyline.
        /// </summary>
        public PointCollection Points
        {
            get
            {
                return ((PointCollection)GetValue(PointsProperty));
            }
            set
            {
                SetValue(PointsProperty, value);
            }
        }

        /// <summary>
        /// Gets a frozen collection of Points for the dependency default value.
        /// </summary>
        /// <remarks>
        /// There are many conditions under which this class can be constructed.
        /// This routine centralizes the construction and freezing of this value
        /// in one place.
        /// </remarks>
        private static PointCollection GetFrozenPointCollection()
        {
            // The default value is shared by every Polyline, so it is frozen to keep one instance
            // from being changed through another.
            PointCollection points = new PointCollection();
            points.Freeze();
            return points;
        }

        #endregion Constructors


        #region FillRule

        /// <summary>
        /// Gets or sets a value that indicates how the Polyline fill is determined.
        /// </summary>
        public FillRule FillRule
        {
            set { SetValue(FillRuleProperty, value); }
            get { return (FillRule)GetValue(FillRuleProperty); }
        }

        /// <summary>
        /// Validates input on FillRule property.
        /// </summary>
        /// <param name="value">value to evaluate</param>
        /// <returns>true if the value is valid</returns>
        private static bool IsFillRuleValid(object value)
        {
            FillRule v = (FillRule)value;
            return (v == FillRule.EvenOdd || v == FillRule.Nonzero);
        }

        #endregion FillRule

        #region Update Geometry    
        
        /// <summary>
        /// Recalculates and caches the geometry that will be filled
        /// </summary>
        protected override void CacheDefiningGeometry()
        {
            // ReMapPoints never returns null in this class, so the Geometry.Empty branch below is
            // reached only if that changes.
            PointCollection remappedPoints = ReMapPoints();
            PathFigure pathFigure = new PathFigure();
            if (remappedPoints == null)
            {
                _PolylineGeometry = Geometry.Empty;
                return;
            }

            // With no points the figure keeps its default start point and no segments, so an empty
            // Points still yields a frozen, drawable PathGeometry.
            if (remappedPoints.Count > 0)
            {
                pathFigure.StartPoint = remappedPoints[0];
                // A single point would give a figure with no segment and draw nothing, so it gets
                // a short stub to make it visible.
                if (remappedPoints.Count == 1)
                {
                    Point[] onePointDisplayedArray = GetOnePointDisplayedArray(remappedPoints);
                    if (onePointDisplayedArray != null)
                    {
                        pathFigure.Segments.Add(new PolyLineSegment(onePointDisplayedArray, true));
                    }
                }
                else
                {
                    // The first point is the figure's start, so only the remaining Count - 1
                    // points go into the segment; 4 points give a start plus 3 segment points.
                    Point[] pointsCollection = new Point[remappedPoints.Count - 1];
                    for (int i = 1; i < remappedPoints.Count; i++)
                    {
                        pointsCollection[i - 1] = remappedPoints[i];
                    }
                    pathFigure.Segments.Add(new PolyLineSegment(pointsCollection, true));
                }
            }

            PathGeometry polylineGeometry = new PathGeometry();
            polylineGeometry.Figures.Add(pathFigure);
            // Copied at build time, so a FillRule change takes effect only once the geometry is
            // cached again.
            polylineGeometry.FillRule = FillRule;
            // Frozen so the cached geometry cannot be changed after it is stored.
            polylineGeometry.Freeze();

            _PolylineGeometry = polylineGeometry;
        }

        private Point[] GetOnePointDisplayedArray(PointCollection points)
        {
            // Only exactly one point gets a stub; any other count returns null and no segment is
            // added.
            if (points == null || points.Count != 1)
                return null;
            // The stub runs half a unit to the right in drawing coordinates, for example (10, 20)
            // becomes a line to (10.5, 20).
            double xRadius = 0.5;
            Point rightPoint = new Point(points[0].X + xRadius, points[0].Y);
            return new[] { points[0], rightPoint };
        }

        /// <summary>
        /// Remaps the points into drawing coordinates
        /// </summary>
        private PointCollection ReMapPoints()
        {
            PointCollection remappedPoints = new PointCollection();
            if (Points == null)
            {
                return remappedPoints;
            }
            foreach (var point in Points)
            {
                // NaN coordinates become 0 before remapping, so a missing value is drawn at the
                // origin of the data range instead of breaking the geometry.
                double x = point.X.IsNaN() ? 0 : point.X;
                double y = point.Y.IsNaN() ? 0 : point.Y;
                var remappedPoint = RemapPoint(x, y);
                remappedPoints.Add(remappedPoint);
            }
            return remappedPoints;
        }

        #endregion Update Geometry
    }
}
