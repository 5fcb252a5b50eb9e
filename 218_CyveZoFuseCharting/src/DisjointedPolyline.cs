/*
 * Draws a polyline in which each pair of neighbouring points becomes a separate open figure, so a
 * point with a NaN coordinate splits the line into pieces. ReMapPoints passes each point of Points
 * through RemapPoint and turns any point with a NaN coordinate into an all-NaN marker.
 * CacheDefiningGeometry then walks neighbouring pairs, skips any pair that touches a marker, and
 * asks GetFigure for the rest. GetFigure trims PointRadius off both ends of each segment along its
 * direction, and hands segments that run straight along an axis to GetVerticalFigure or
 * GetHorizontalFigure. The frozen result is cached for DefiningGeometry, and the figure builders
 * are virtual so subclasses can change how segments are shaped.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace CyveZo.Fuse.Charting
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DisjointedPolyline : Shape
    {
        #region Overrides

        /// <summary>
        /// Last geometry built by CacheDefiningGeometry. It is null until the first build and is
        /// then replaced by a new frozen object on every rebuild.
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

        #region Points (Value)
        /// <summary>
        /// The default is a single empty frozen collection that the metadata shares across every
        /// instance. Because it is frozen, no element can alter that shared default.
        /// </summary>
        public static readonly DependencyProperty PointsProperty =
                DependencyProperty.Register("Points",
                                             typeof(PointCollection),
                                             typeof(DisjointedPolyline),
                                             new FrameworkPropertyMetadata(GetFrozenPointCollection(),
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Returns a new, empty, Frozen PointCollection.
        /// </summary>
        /// <returns></returns>
        static private PointCollection GetFrozenPointCollection()
        {
            PointCollection returnValue = new PointCollection();
            returnValue.Freeze();
            return returnValue;
        }

        public PointCollection Points
        {
            get
            {
                return (PointCollection)GetValue(PointsProperty);
            }

            set
            {
                SetValue(PointsProperty, value);
            }
        }


        #endregion Points (Value)

        #region FillRule (Value)

        public FillRule FillRule
        {
            get
            {
                return (FillRule)GetValue(FillRuleProperty);
            }
            set
            {
                SetValue(FillRuleProperty, value);
            }
        }

        /// <summary>
        /// The value is copied onto each built PathGeometry, and the default is EvenOdd. The
        /// validate callback makes SetValue reject anything other than EvenOdd or Nonzero, such as
        /// an out-of-range integer cast to FillRule.
        /// </summary>
        public static readonly DependencyProperty FillRuleProperty =
                DependencyProperty.Register("FillRule",
                                             typeof(FillRule),
                                             typeof(DisjointedPolyline),
                                             new FrameworkPropertyMetadata(FillRule.EvenOdd,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender),
                                             new ValidateValueCallback(IsFillRuleValid));


        private static bool IsFillRuleValid(object value)
        {
            FillRule fillRule = (FillRule)value;
            return fillRule == FillRule.EvenOdd || fillRule == FillRule.Nonzero;
        }

        #endregion FillRule (Value)

        #region PointRadius (Value)
        /// <summary>
        /// Distance trimmed from each end of every segment, in remapped units. The default of 0
        /// draws every segment fully from point to point.
        /// </summary>
        public static readonly DependencyProperty PointRadiusProperty =
                DependencyProperty.Register("PointRadius",
                                             typeof(double),
                                             typeof(DisjointedPolyline),
                                             new FrameworkPropertyMetadata((double)0.0d,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsRender,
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
        /// A value that IsValid rejects becomes 0, and a negative value is mirrored, so -2.5 is
        /// stored as 2.5. Other values are returned unchanged.
        /// </summary>
        private static object CoercePointRadiusValue(DependencyObject d, object value)
        {
            double pointRadius = (double)value;
            if(!pointRadius.IsValid())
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
            // ReMapPoints never returns null, so the usual outcome is a PathGeometry, which may
            // have no figures.
            PointCollection points = ReMapPoints();
               
            // If no points are available in supplied collection, make the geometry empty

            if(points == null)
            {
                _PathGeometry = Geometry.Empty;
                return;
            }
            

            // With fewer than two points no figure is added, so the result is an empty
            // PathGeometry rather than Geometry.Empty.
            PathGeometry returnGeometry = new PathGeometry();

            // Use FillRule specified in Style to determine style of filled regions in geometry.			
            returnGeometry.FillRule = this.FillRule;

            // Create the figures to be displayed and add to geometry
            if (points.Count > 1)
            {
                // Each index pairs with the next one, so n points give at most n-1 figures.
                for (int i = 0; i < points.Count; i++)
                {
                    // The last index has no next point, so it starts no segment.
                    if (i != (points.Count - 1))
                    {
                        Point startPoint = points[i];
                        Point endPoint = points[i + 1];

                        // A pair is dropped when either point is a NaN marker, and this is what
                        // cuts the line. Example: for A, marker, B, C only the figure B-C is
                        // produced, because A-marker and marker-B are both skipped.
                        if (!startPoint.X.IsNaN() && !startPoint.Y.IsNaN() && !endPoint.X.IsNaN() && !endPoint.Y.IsNaN())
                        {
                            PathFigure pf = GetFigure(startPoint, endPoint);
                            returnGeometry.Figures.Add(pf);
                        }                        
                    }
                }
            }

            // Freeze the geometry for performance benefits
            returnGeometry.Freeze();

            _PathGeometry = returnGeometry;
        }

        /// <summary>
        /// Takes the provided points and re-maps them to a plot area
        /// </summary>
        /// <returns></returns>
        private PointCollection ReMapPoints()
        {
            // Always returns a non-null collection. It is empty when Points is null, and otherwise
            // holds one entry per input point in the same order, so its indexes line up with
            // Points.
            PointCollection mappedPoints = new PointCollection();
            
            // If no points given, nothing can be done
            if (this.Points == null)
                return mappedPoints;            

            foreach (Point p in this.Points)
            {                
                // A point with only one NaN coordinate also becomes a full NaN marker instead of
                // being remapped, so it breaks the line in the same way.
                if(p.X.IsNaN() || p.Y.IsNaN())
                {
                    Point blank = new Point(Double.NaN, Double.NaN);
                    mappedPoints.Add(blank);
                } 
                else 
                {
                    double x = p.X;
                    double y = p.Y;

                    Point mappedPoint = RemapPoint(x, y);
                    mappedPoints.Add(mappedPoint);
                }
            }

            return mappedPoints;
        }

        /// <summary>
        /// Returns an empty figure when an end is NaN or both ends are equal, so a zero-length
        /// segment adds nothing. With radius 0 it draws a plain line from start to end; otherwise
        /// each end moves PointRadius toward the other end along the segment.
        /// </summary>
        protected virtual PathFigure GetFigure(Point startPoint, Point endPoint)
        {
            PathFigure pathFigure = new PathFigure();

            if (startPoint.X.IsNaN() || startPoint.Y.IsNaN() || endPoint.X.IsNaN() || endPoint.Y.IsNaN())
                return pathFigure;

            if (startPoint == endPoint)
                return pathFigure;

            double radius = (this.PointRadius.IsNaN()) ? 0 : this.PointRadius;

            if (radius == 0)
            {
                return new PathFigure()
                {
                    IsClosed = false,
                    StartPoint = startPoint,
                    Segments = {new LineSegment(endPoint, true)}
                };
            }

            // The signs (-1, 0 or 1) of the change in X and in Y choose the branch: no change in X
            // means vertical, no change in Y means horizontal, and anything else is diagonal. Both
            // signs cannot be 0 here, because equal points have already returned.
            short xPosition = GetRelativePosition(startPoint.X, endPoint.X);
            short yPosition = GetRelativePosition(startPoint.Y, endPoint.Y);

            if (xPosition == 0)
            {
                pathFigure = GetVerticalFigure(startPoint, endPoint, radius, yPosition);
            }
            else if (yPosition == 0)
            {
                pathFigure = GetHorizontalFigure(startPoint, endPoint, radius, xPosition);
            }
            else
            {                
                // Diagonal trim: deltaX/length and deltaY/length are the parts of the unit
                // direction, so multiplying them by the radius moves each end exactly radius along
                // the line. Example: start (0,0), end (30,40), radius 5 gives length 50, an X trim
                // of 3 and a Y trim of 4, and with both signs +1 the result runs from (3,4) to
                // (27,36).
                double deltaX = Math.Abs(endPoint.X - startPoint.X);

                double deltaY = Math.Abs(endPoint.Y - startPoint.Y);

                double xyValue = Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
                                                       
                // Mind the names: deltaXYRatio is deltaY/length and feeds the Y trim, while
                // deltaYXRatio is deltaX/length and feeds the X trim.
                double deltaXYRatio = (xyValue != 0) ? (deltaY / xyValue) : 0;
                double deltaYXRatio = (xyValue != 0) ? (deltaX / xyValue) : 0;

                // The changes in coordinates from the center of the arc to the endpoint of the arc
                // is based upon a right triangle the varies with the positions.
                double deltaXRadius = deltaYXRatio * radius;                
                double deltaYRadius = deltaXYRatio * radius;

                // The start moves toward the end using the position signs, and the end moves back
                // toward the start with the signs flipped.
                Point start = new Point()
                {
                    X = startPoint.X + (xPosition * deltaXRadius),
                    Y = startPoint.Y + (yPosition * deltaYRadius)
                };

                Point end = new Point()
                {
                    X = endPoint.X + (xPosition * -1 * deltaXRadius),
                    Y = endPoint.Y + (yPosition * -1 * deltaYRadius)
                };

                pathFigure = BuildFigure(start, end);
            }

            return pathFigure;
        }

        /// <summary>
        /// Returns the sign of end minus start as a short: 0 when they are equal, 1 when end is
        /// larger, and -1 otherwise. For example, start 5 and end 2 give -1.
        /// </summary>
        protected short GetRelativePosition(double start, double end)
        {
            if (start == end)
                return 0;

            if (end > start)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// X stays fixed, and yPosition moves start radius toward end and end radius toward start.
        /// Example: (10,0) to (10,20) with radius 3 gives (10,3) to (10,17).
        /// </summary>
        protected virtual PathFigure GetVerticalFigure(Point startPoint, Point endPoint, double radius, short yPosition)
        {
            Point start = new Point()
            {
                X = startPoint.X,
                Y = startPoint.Y + (yPosition * radius)
            };

            Point end = new Point()
            {
                X = endPoint.X,
                Y = endPoint.Y + (yPosition * -1 * radius)
            };

            return BuildFigure(start, end);
        }

        /// <summary>
        /// Y stays fixed and the ends move along X. Example: (0,5) to (-20,5) with radius 3 gives
        /// xPosition -1, so the result runs from (-3,5) to (-17,5).
        /// </summary>
        protected virtual PathFigure GetHorizontalFigure(Point startPoint, Point endPoint, double radius, short xPosition)
        {
            Point start = new Point()
            {
                X = startPoint.X + (xPosition * radius),
                Y = startPoint.Y
            };

            Point end = new Point()
            {
                X = endPoint.X + (xPosition * -1 * radius),
                Y = endPoint.Y
            };

            return BuildFigure(start, end);

        }

        /// <summary>
        /// Draws one stroked segment in an open figure from p1 to p2. It is virtual so a subclass
        /// can change how each trimmed segment is drawn.
        /// </summary>
        protected virtual PathFigure BuildFigure(Point p1, Point p2)
        {
            LineSegment ls = new LineSegment();
            ls.IsStroked = true;
            ls.Point = p2;

            return new PathFigure() { IsClosed = false, StartPoint = p1, Segments = { ls } };
        }

        #endregion
    }
}
