/*
 * Draws the line between two plotted points, cut short by the point radius at any end that lies
 * within two drawing units on X of a selected frequency; other ends meet the point exactly.
 * GetFigure picks the case: a plain line when the radius is about zero, the vertical or horizontal
 * override when one axis has a zero relative position, and otherwise a diagonal trim whose radius
 * is split into X and Y parts by the segment angle. Each end is tested on its own through
 * ShouldUseRadius, and every trimmed case ends in BuildFigure.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    public class SelectiveDisjointedPolyline : DisjointedPolyline
    {
        /// <summary>
        /// Values are X positions in data units; ShouldUseRadius remaps them with RemapPoint before
        /// comparing them with drawing coordinates. The default null turns off all trimming.
        /// </summary>
        public static readonly DependencyProperty SelectedFrequenciesProperty = DependencyProperty.Register(
           "SelectedFrequencies",
           typeof(DoubleCollection),
           typeof(SelectiveDisjointedPolyline), new PropertyMetadata(null));

        /// <summary>
        /// Tolerance used to treat the radius or the segment length as zero.
        /// </summary>
        private const double Epsilon = 0.0001;

        public DoubleCollection SelectedFrequencies
        {
            get
            {
                return (DoubleCollection)GetValue(SelectedFrequenciesProperty);
            }
            set
            {
                SetValue(SelectedFrequenciesProperty, value);
            }
        }

        protected override PathFigure GetFigure(Point startPoint, Point endPoint)
        {
            var figure = new PathFigure();
            // NaN or coincident endpoints give an empty figure with no segments, so nothing is
            // drawn for that pair.
            if (startPoint.X.IsNaN() || startPoint.Y.IsNaN() || endPoint.X.IsNaN() || endPoint.Y.IsNaN())
                return figure;
            if (startPoint == endPoint)
                return figure;

            // A NaN radius counts as zero, which takes the untrimmed straight-line path below.
            var radius = PointRadius.IsNaN() ? 0 : PointRadius;

            if (Math.Abs(radius) < Epsilon)
            {
                return new PathFigure
                {
                    IsClosed = false,
                    StartPoint = startPoint,
                    Segments =
                        {
                            new LineSegment(endPoint,
                                            true)
                        }
                };
            }

            // These positions are used as sign multipliers on the offsets; a zero on one axis
            // sends the pair to the axis-aligned cases.
            var xPosition = GetRelativePosition(startPoint.X, endPoint.X);
            var yPosition = GetRelativePosition(startPoint.Y, endPoint.Y);

            if (xPosition == 0)
            {
                figure = GetVerticalFigure(startPoint, endPoint,
                    radius, yPosition);
            }
            else if (yPosition == 0)
            {
                figure = GetHorizontalFigure(startPoint, endPoint,
                    radius, xPosition);
            }
            else
            {
                // The radius is split by the segment angle so the offset runs along the line: for
                // start (0,0), end (3,4) and radius 5, the hypotenuse is 5, sin is 0.8 and cos is
                // 0.6, giving an X offset of 3 and a Y offset of 4, a vector of length 5.
                var deltaX = Math.Abs(endPoint.X - startPoint.X);
                var deltaY = Math.Abs(endPoint.Y - startPoint.Y);
                var hypotenuse = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                // Guards the division; start and end differ here, but their distance can still be
                // tiny.
                var sinTheta = Math.Abs(hypotenuse) > Epsilon ? deltaY / hypotenuse : 0;
                var cosTheta = Math.Abs(hypotenuse) > Epsilon ? deltaX / hypotenuse : 0;

                // yRadius holds the X component and xRadius the Y component, as their use below
                // shows.
                double yRadius = cosTheta * radius;
                double xRadius = sinTheta * radius;

                Point correctedStartPoint = new Point();
                if (ShouldUseRadius(startPoint))
                {
                    correctedStartPoint.X = startPoint.X + xPosition * yRadius;
                    correctedStartPoint.Y = startPoint.Y + yPosition * xRadius;
                }
                else
                {
                    correctedStartPoint.X = startPoint.X;
                    correctedStartPoint.Y = startPoint.Y;
                }

                Point correctedEndPoint = new Point();
                if (ShouldUseRadius(endPoint))
                {
                    // The end offset uses the opposite sign to the start offset, so the two trims
                    // move in opposite directions along the line.
                    correctedEndPoint.X = endPoint.X + xPosition * -1 * yRadius;
                    correctedEndPoint.Y = endPoint.Y + yPosition * -1 * xRadius;
                }
                else
                {
                    correctedEndPoint.X = endPoint.X;
                    correctedEndPoint.Y = endPoint.Y;
                }

                figure = BuildFigure(correctedStartPoint, correctedEndPoint);
            }


            return figure;
        }

        /// <summary>
        /// Remaps every non-NaN selected frequency to a drawing point at y 0 and reports whether
        /// any lies near the given point; the list is rebuilt on each call, and a null or empty
        /// collection gives false.
        /// </summary>
        private bool ShouldUseRadius(Point point)
        {
            var frequenciesWithRadius = new PointCollection();
            if (SelectedFrequencies == null)
                return false;
            foreach (var frequency in SelectedFrequencies)
            {
                if (frequency.IsNaN())
                    continue;
                var remappedFrequencyPoint = RemapPoint(frequency, 0);
                frequenciesWithRadius.Add(remappedFrequencyPoint);
            }
            // Only X is compared, with a tolerance of 2 drawing units, so the Y of the point plays
            // no part.
            return frequenciesWithRadius.Any(x => Math.Abs(x.X - point.X) < 2);
        }

        /// <summary>
        /// Builds an open figure holding one stroked LineSegment from p1 to p2; all three trimming
        /// paths end here.
        /// </summary>
        protected override PathFigure BuildFigure(Point p1, Point p2)
        {
            var lineSegment = new LineSegment();
            lineSegment.IsStroked = true;
            lineSegment.Point = p2;


            return new PathFigure
            {
                IsClosed = false,
                StartPoint = p1,
                Segments =
                        {
                            lineSegment
                        }
            };
        }

        /// <summary>
        /// The segment is horizontal, so only X moves, by the full radius, at each end that passes
        /// ShouldUseRadius.
        /// </summary>
        protected override PathFigure GetHorizontalFigure(Point startPoint, Point endPoint, double radius, short xPosition)
        {
            Point correctedStartPoint = new Point();
            if (ShouldUseRadius(startPoint))
            {
                correctedStartPoint.X = startPoint.X + xPosition * radius;
                correctedStartPoint.Y = startPoint.Y;
            }
            else
            {
                correctedStartPoint.X = startPoint.X;
                correctedStartPoint.Y = startPoint.Y;
            }

            Point correctedEndPoint = new Point();
            if (ShouldUseRadius(endPoint))
            {
                correctedEndPoint.X = endPoint.X + xPosition * -1 * radius;
                correctedEndPoint.Y = endPoint.Y;
            }
            else
            {
                correctedEndPoint.X = endPoint.X;
                correctedEndPoint.Y = endPoint.Y;
            }

            return BuildFigure(
                correctedStartPoint,
                correctedEndPoint);
        }

        /// <summary>
        /// Mirror of the horizontal case: X stays and Y moves by the full radius at each end that
        /// passes ShouldUseRadius, with opposite signs at the two ends.
        /// </summary>
        protected override PathFigure GetVerticalFigure(Point startPoint, Point endPoint, double radius, short yPosition)
        {
            Point correctedStartPoint = new Point();
            if (ShouldUseRadius(startPoint))
            {
                correctedStartPoint.X = startPoint.X;
                correctedStartPoint.Y = startPoint.Y + yPosition * radius;
            }
            else
            {
                correctedStartPoint.X = startPoint.X;
                correctedStartPoint.Y = startPoint.Y;
            }

            Point correctedEndPoint = new Point();
            if (ShouldUseRadius(endPoint))
            {
                correctedEndPoint.X = endPoint.X;
                correctedEndPoint.Y = endPoint.Y + yPosition * -1 * radius;
            }
            else
            {
                correctedEndPoint.X = endPoint.X;
                correctedEndPoint.Y = endPoint.Y;
            }

            return BuildFigure(
                correctedStartPoint,
                correctedEndPoint);
        }
    }
}
