/*
 * OxyPlot line series that draws each segment between consecutive points separately. Each end is
 * pulled back so the line stops just outside the marker outline instead of running under it.
 * RenderLineAndMarkers draws lines first and markers on top. RenderLine calls
 * GenerateMarginedPoints, which calls MarginPoint for each end. MarginPoint finds a parameter t
 * along the segment, either from a circle-radius formula or from ProcessOutline, ProcessSegment
 * and the two intersect helpers applied to polygon marker outlines. UpdateBrush and
 * UpdateMarkerSize adjust colours and sizes after construction.
 */
using OxyPlot;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
    /// <summary>
    /// Abstract base, so concrete series types derive from it and can override RenderLine and
    /// RenderMarkers.
    /// </summary>
    internal abstract class CyveZoLineSeries : LineSeries
    {
        /// <summary>
        /// The amount of margin to place around the ScreenPoint.
        /// </summary>
        protected const double MARGIN = 2.0;

        /// <summary>
        /// These defaults are applied by the constructor, and UpdateMarkerSize scales the size and
        /// thickness values from them.
        /// </summary>
        protected const LineStyle DEFAULT_LINE_STYLE = LineStyle.Solid;

        protected const double DEFAULT_MIN_STROKE_THICKNESS = 0.3;

        protected const double DEFAULT_STROKE_THICKNESS = 2.0;

        protected const double DEFAULT_MARKER_SIZE = 6.0;

        protected const double DEFAULT_MARKER_STROKE_THICKNESS = 2.0;

        /// <summary>
        /// Alpha is 0, so markers are drawn hollow and show only their stroke.
        /// </summary>
        protected static readonly OxyColor DEFAULT_MARKER_FILL_COLOR = OxyColor.FromArgb(0, 255, 255, 255);

        public bool DisplayMarker { get; set; }

        /// <summary>
        /// This controls whether or not we can display the last marker on the chart. Because the line series is also used to
        /// render LWL curves, we need a way to disable the last marker so the last marker is only displayed for the hearing level curves.
        /// </summary>
        public bool DisplayLastMarker { get; set; }

        /// <summary>
        /// Both branches of RenderLineAndMarkers call the same RenderLine, so this flag currently
        /// changes nothing there.
        /// </summary>
        public bool RenderOxyMethod { get; set; }

        /// <summary>
        /// The brush is applied first, so a null brush leaves the OxyPlot default Color and
        /// MarkerStroke in place.
        /// </summary>
        internal CyveZoLineSeries(SolidColorBrush brush, bool displayMarker = true, bool renderOxyMethod = false)
        {
            UpdateBrush(brush);
            LineStyle = DEFAULT_LINE_STYLE;
            StrokeThickness = DEFAULT_STROKE_THICKNESS;
            MarkerFill = DEFAULT_MARKER_FILL_COLOR;
            MarkerSize = DEFAULT_MARKER_SIZE;
            MarkerStrokeThickness = DEFAULT_MARKER_STROKE_THICKNESS;
            DisplayMarker = displayMarker;
            RenderOxyMethod = renderOxyMethod;
            DisplayLastMarker = true;
        }

        /// <summary>
        /// Lines are drawn only when the stroke is positive and the actual style is not None.
        /// Markers are drawn after the lines, so they paint over any line ends.
        /// </summary>
        protected override void RenderLineAndMarkers(IRenderContext rc, IList<ScreenPoint> pointsToRender)
        {
            if ((StrokeThickness > 0) && (ActualLineStyle != LineStyle.None))
            {
                var points = pointsToRender;
                if (DisplayMarker && !RenderOxyMethod)
                {
                    this.RenderLine(rc, points);
                }
                else
                {
                    this.RenderLine(rc, points);
                }
            }

            if (DisplayMarker)
            {
                RenderMarkers(rc, pointsToRender);
            }
        }

        /// <summary>
        /// Each end is moved toward the other by its own marker outline. When m0 or m1 is null, the
        /// series MarkerType is used for that end.
        /// </summary>
        protected internal IList<ScreenPoint> GenerateMarginedPoints(ScreenPoint p0, ScreenPoint p1, CurveMarkerElement m0 = null, CurveMarkerElement m1 = null)
        {
            var p0Anchored = MarginPoint(m0, p0, p1);
            var p1Anchored = MarginPoint(m1, p1, p0);

            return new ScreenPoint[] { p0Anchored, p1Anchored };
        }

        /// <summary>
        /// Fewer than two points draws nothing. Each pair becomes its own two-point line, so the
        /// gaps at markers are not joined.
        /// </summary>
        protected internal virtual void RenderLine(IRenderContext renderContext, IList<ScreenPoint> screenPoints)
        {
            for (int i = 1, count = screenPoints.Count; i < count; i++)
            {
                var segment = GenerateMarginedPoints(screenPoints[i - 1], screenPoints[i]);
                // With the last marker hidden, the final segment runs all the way to the last
                // point instead of stopping short of an absent marker.
                if (!DisplayLastMarker && i == count - 1)
                {
                    segment[1] = screenPoints[i];
                }

                // The dash array comes from LineStyle rather than ActualLineStyle.
                renderContext.DrawLine(segment, Color, StrokeThickness, EdgeRenderingMode.Adaptive, LineStyleHelper.GetDashArray(LineStyle), LineJoin.Round);
            }
        }

        protected internal virtual void RenderMarkers(IRenderContext renderContext, IList<ScreenPoint> pointsToRender)
        {
            // When the last marker is hidden, the final point is skipped. An empty list gives a
            // count of -1, and the loop does not run.
            var count = DisplayLastMarker ? pointsToRender.Count : pointsToRender.Count - 1;
            for (var i = 0; i < count; i++)
            {
                renderContext.DrawMarker(pointsToRender[i], MarkerType, MarkerOutline, MarkerSize, MarkerFill, MarkerStroke, MarkerStrokeThickness, EdgeRenderingMode.Adaptive);
            }
        }

        /// <summary>
        /// Displaces a ScreenPoint so that it appears just outside the outline of the Marker.
        /// </summary>
        /// <param name="markerElement">The marker for the starting ScreenPoint.</param>
        /// <param name="markerPoint">The ScreenPoint of the starting marker.</param>
        /// <param name="endPoint">The path going towards the coordinates or ScreenPoint of the Marker.</param>
        /// <returns>The margined ScreenPoint.</returns>
        private ScreenPoint MarginPoint(CurveMarkerElement markerElement, ScreenPoint markerPoint, ScreenPoint endPoint)
        {
            // A per-point marker element overrides the series marker type. With no marker, the
            // line end is left where it is.
            var markerType = markerElement?.MarkerType ?? MarkerType;
            if (markerType == MarkerType.None)
            {
                return markerPoint;
            }

            // The result is endPoint + t·(dx, dy), so t = 1 is the marker point itself and t = 0
            // is the far end of the segment.
            var dx = markerPoint.X - endPoint.X;
            var dy = markerPoint.Y - endPoint.Y;

            // Divide the stroke thickness by 2 to get a value centered on the point. This prevents visible overlapping
            // of the lines.
            if (Math.Abs(dx) > 1 && Math.Abs(dy / dx) < 1)
            {
                // This applies only to segments wider than one pixel whose slope is under 45
                // degrees. Both ends are lifted by half the stroke, for example 1 px when
                // StrokeThickness is 2. Because dx and dy were taken before the shift and both
                // points move equally, the direction is unchanged.
                markerPoint = new ScreenPoint(markerPoint.X, markerPoint.Y - StrokeThickness / 2);
                endPoint = new ScreenPoint(endPoint.X, endPoint.Y - StrokeThickness / 2);
            }

            var t = 1.0;
            List<Tuple<ScreenPoint, ScreenPoint>> segments = null;
            switch (markerType)
            {
                case MarkerType.Circle:
                    // This stops the line at marker size plus margin plus half the marker stroke
                    // from the centre. With 6, 2 and 2 that is 9 px, and a 90 px segment gives t =
                    // 1 − 9/90 = 0.9. The result is not clamped here.
                    t = 1 - ((MarkerSize + MARGIN + MarkerStrokeThickness / 2) / Math.Sqrt(dx * dx + dy * dy));
                    break;
                case MarkerType.Square:
                case MarkerType.Diamond:
                case MarkerType.Triangle:
                case MarkerType.Cross:
                    // Built-in polygon markers take their outline from CyvezoMarkers.
                    segments = CyvezoMarkers.MarkerSegments(markerType);
                    break;
                default:
                    // Other types use the element's custom outline. Without an element the
                    // segments stay null, t stays 1, and the marker point is returned unchanged.
                    segments = markerElement?.Marker?.MarkerSegments;
                    break;
            }

            if (segments != null)
            {
                t = ProcessOutline(segments, MarkerSize, MarkerStrokeThickness, markerPoint, endPoint, dx, dy);
            }

            return new ScreenPoint(endPoint.X + t * dx, endPoint.Y + t * dy);
        }

        /// <summary>
        /// Solves endPoint + t·(dx, dy) = m0 + s·(m1 − m0) by Cramer's rule. Near-parallel lines
        /// return MaxValue. A hit counts only when s lies within the outline segment, with a 0.001
        /// tolerance, and t lies within [0, 1].
        /// </summary>
        private static double IntersectSegment(ScreenPoint m0, ScreenPoint m1, ScreenPoint endPoint, double dx, double dy)
        {
            var tdx = m1.X - m0.X;
            var tdy = m1.Y - m0.Y;
            var det = -tdx * dy + tdy * dx;
            if (Math.Abs(det) < 0.00001)
            {
                return double.MaxValue;
            }

            var rdx = endPoint.X - m0.X;
            var rdy = endPoint.Y - m0.Y;
            var s = (-rdx * dy + rdy * dx) / det;
            var t = (tdx * rdy - tdy * rdx) / det;
            return s < -0.001 || s > 1.001 || t < 0 || t > 1 ? double.MaxValue : t;
        }

        /// <summary>
        /// Solves |(endPoint − center) + t·(dx, dy)|² = radius², using the reduced discriminant b²
        /// − l2·c. A small negative value means a miss, and a near-zero value means a tangent with
        /// a single root. Otherwise the smaller root, which is nearer endPoint, is tried first and
        /// the larger root is used only if that one falls outside [−0.001, 1.001].
        /// </summary>
        private static double IntersectCircle(ScreenPoint center, double radius, ScreenPoint endPoint, double dx, double dy)
        {
            var l2 = dx * dx + dy * dy;
            var ocx = endPoint.X - center.X;
            var ocy = endPoint.Y - center.Y;
            var b = dx * ocx + dy * ocy;
            var c = ocx * ocx + ocy * ocy - radius * radius;
            var t = double.MaxValue;
            var det = b * b - l2 * c;
            if (det < -0.001)
            {
                return t;
            }

            if (det < 0.001)
            {
                t = -b / l2;
                return t < -0.001 || t > 1.001 ? double.MaxValue : t;
            }

            det = Math.Sqrt(det);
            t = (-b - det) / l2;
            if (-0.001 < t && t < 1.001)
            {
                return t;
            }

            t = (-b + det) / l2;
            return t < -0.001 || t > 1.001 ? double.MaxValue : t;
        }

        /// <summary>
        /// Treats the outline edge as a capsule of radius MARGIN + thickness/2, for example 2 + 2/2
        /// = 3. The capsule is made of two copies of the edge offset along its normal plus a circle
        /// at each end. The earliest hit along the segment is returned, capped at 1.
        /// </summary>
        private static double ProcessSegment(ScreenPoint m0, ScreenPoint m1, double thickness, ScreenPoint endPoint, double dx, double dy)
        {
            var tdx = m1.X - m0.X;
            var tdy = m1.Y - m0.Y;
            var dist = Math.Sqrt(tdx * tdx + tdy * tdy);
            var offset = MARGIN + (thickness / 2);
            var t = 1.0;
            var multiplier = offset / dist;
            // (tdy, −tdx) scaled by offset/dist is the unit normal times offset, so this copy lies
            // offset pixels to one side and the next copy lies on the other side.
            var p0 = new ScreenPoint(m0.X + (multiplier * tdy), m0.Y - (multiplier * tdx));
            var p1 = new ScreenPoint(m1.X + (multiplier * tdy), m1.Y - (multiplier * tdx));
            var tt = IntersectSegment(p0, p1, endPoint, dx, dy);
            if (tt < t)
            {
                t = tt;
            }

            p0 = new ScreenPoint(m0.X - (multiplier * tdy), m0.Y + (multiplier * tdx));
            p1 = new ScreenPoint(m1.X - (multiplier * tdy), m1.Y + (multiplier * tdx));
            tt = IntersectSegment(p0, p1, endPoint, dx, dy);
            if (tt < t)
            {
                t = tt;
            }

            tt = IntersectCircle(m0, offset, endPoint, dx, dy);
            if (tt < t)
            {
                t = tt;
            }

            tt = IntersectCircle(m1, offset, endPoint, dx, dy);
            if (tt < t)
            {
                t = tt;
            }

            return t;
        }

        /// <summary>
        /// Outline points are offsets per unit of marker size, scaled by markerSize around the
        /// marker point. The smallest t over all edges is clamped to [0, 1], and an empty outline
        /// yields 1.
        /// </summary>
        private static double ProcessOutline(List<Tuple<ScreenPoint, ScreenPoint>> markerSegments, double markerSize, double thickness, ScreenPoint markerPoint, ScreenPoint endPoint, double dx, double dy)
        {
            var t = double.MaxValue;
            foreach (var segment in markerSegments)
            {
                var p0 = new ScreenPoint(markerPoint.X + (markerSize * segment.Item1.X), markerPoint.Y + (markerSize * segment.Item1.Y));
                var p1 = new ScreenPoint(markerPoint.X + (markerSize * segment.Item2.X), markerPoint.Y + (markerSize * segment.Item2.Y));
                var tt = ProcessSegment(p0, p1, thickness, endPoint, dx, dy);
                if (tt < t)
                {
                    t = tt;
                }
            }

            return t < 0 ? 0 : t > 1 ? 1 : t;
        }

        /// <summary>
        /// Copies all four ARGB channels so transparency is kept, and gives markers the same colour
        /// as the line.
        /// </summary>
        internal void UpdateBrush(SolidColorBrush brush)
        {
            // Only process the line series if the brush is not null
            if (brush != null)
            {
                Color = OxyColor.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
                MarkerStroke = Color;
            }
        }

        /// <summary>
        /// Marker size is a third of the factor, capped at the default of 6. Below the cap both
        /// strokes scale by size/6 with a floor of 0.3. For example, a factor of 9 gives size 3, a
        /// ratio of 0.5, and strokes of 1 and 1. A factor of 18 or more restores the default
        /// thicknesses.
        /// </summary>
        internal void UpdateMarkerSize(double markerFactor)
        {
            var markerSize = markerFactor / 3.0;
            MarkerSize = Math.Min(markerSize, DEFAULT_MARKER_SIZE);
            if (markerSize < DEFAULT_MARKER_SIZE)
            {
                var dSize = markerSize / DEFAULT_MARKER_SIZE;
                var thickness = dSize * DEFAULT_STROKE_THICKNESS;
                StrokeThickness = Math.Max(DEFAULT_MIN_STROKE_THICKNESS, thickness);

                thickness = dSize * DEFAULT_MARKER_STROKE_THICKNESS;
                MarkerStrokeThickness = Math.Max(DEFAULT_MIN_STROKE_THICKNESS, thickness);
            }
            else
            {
                StrokeThickness = DEFAULT_STROKE_THICKNESS;
                MarkerStrokeThickness = DEFAULT_MARKER_STROKE_THICKNESS;
            }
        }
    }
}
