/*
 * Builds a drawable marker shape. A name that parses as an OxyPlot MarkerType is drawn with
 * OxyPlot's built-in marker; any other name is looked up as a geometry resource, whose ellipses
 * become circles and whose line paths become outlines. The constructor parses the shape, then
 * Scale moves every coordinate so the insertion point becomes the origin and multiplies it by the
 * scale. Draw later multiplies again by the marker size and adds the data point's screen position.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    /// <summary>
    /// Stores the shape of a CyvezoMarker, a subset of a group of geometry in the application resources
    /// </summary>
    internal class CyvezoMarker
    {
        /// <summary>
        /// Resource-space point that becomes (0,0) after scaling; it defaults to 50,50 for custom
        /// shapes and is 0,0 for built-in markers.
        /// </summary>
        ScreenPoint _InsertionPoint;

        /// <summary>
        /// One polyline per path figure, in resource space until Scale rewrites it in place.
        /// </summary>
        List<List<ScreenPoint>> MarkerOutlines
        {
            get; set;
        }

        internal MarkerType MarkerType
        {
            get; set;
        }

        internal List<CyvezoCircle> MarkerCircles { get; private set; }

        /// <summary>
        /// Consecutive point pairs of every outline, rebuilt by Scale; null when there are no
        /// outlines.
        /// </summary>
        internal List<Tuple<ScreenPoint, ScreenPoint>> MarkerSegments { get; private set; }

        private void ParsePath(PathGeometry pathGeometry)
        {
            if (pathGeometry?.Figures?.Any() == true)
            {
                if (MarkerOutlines == null)
                    MarkerOutlines = new List<List<ScreenPoint>>();

                foreach (var pathFigure in pathGeometry?.Figures)
                {
                    var segmentList = new List<ScreenPoint> { new ScreenPoint(pathFigure.StartPoint.X, pathFigure.StartPoint.Y) };

                    // Only straight line and polyline segments contribute points; arcs and curves
                    // in the figure are skipped.
                    foreach (var pathSegment in pathFigure.Segments)
                    {
                        if (pathSegment is LineSegment lineSegment)
                        {
                            segmentList.Add(new(lineSegment.Point.X, lineSegment.Point.Y ));
                        }
                        else if (pathSegment is PolyLineSegment polyLineSegment)
                        {
                            foreach (var polyPoint in polyLineSegment.Points)
                            {
                                segmentList.Add(new(polyPoint.X, polyPoint.Y));
                            }
                        }
                    }
                    // A figure reduced to its start point alone draws nothing, so it is dropped.
                    if (segmentList.Count > 1)
                        MarkerOutlines.Add(segmentList);
                }
            }
        }

        private void ParseCircle(EllipseGeometry ellipseGeometry)
        {
            if (ellipseGeometry != null)
            {
                if (MarkerCircles == null) MarkerCircles = new List<CyvezoCircle>();
                // An ellipse becomes a circle using the smaller of its two radii, so a 3 by 5
                // ellipse gives radius 3.
                MarkerCircles.Add(new CyvezoCircle
                {
                    Center = new ScreenPoint(ellipseGeometry.Center.X, ellipseGeometry.Center.Y),
                    Radius = Math.Min(ellipseGeometry.RadiusX, ellipseGeometry.RadiusY)
                });
            }
        }

        void UpdateMarkerSegments()
        {
            if (MarkerOutlines?.Any() == true)
            {
                MarkerSegments = new List<Tuple<ScreenPoint, ScreenPoint>>();

                foreach (var segmentList in MarkerOutlines)
                {
                    // An outline of n points yields n-1 segments, one from each point to the next.
                    for (var i = 1; i < segmentList?.Count; i++)
                    {
                        MarkerSegments.Add(new Tuple<ScreenPoint, ScreenPoint>(segmentList[i - 1], segmentList[i]));
                    }
                }
            }
            else
            {
                MarkerSegments = null;
            }
        }

        internal CyvezoMarker(string markerType, string origin, double scale)
        {
            // If this is already a valid OxyPlot.MarkerType, don't attempt to map to a custom shape
            MarkerType markerTypeEnumValue = MarkerType.None;
            // Enum.TryParse is case-sensitive here, so only exact enum names such as Circle select
            // a built-in shape; anything else is treated as a custom resource key.
            this.MarkerType = Enum.TryParse(markerType, out markerTypeEnumValue) ? markerTypeEnumValue : OxyPlot.MarkerType.Custom;

            if (this.MarkerType == OxyPlot.MarkerType.Custom)
            {
                var insertionPointX = 50.0;
                var insertionPointY = 50.0;
                // Origin is expected as x,y. A part that fails to parse becomes 0 rather than 50,
                // and AllowDecimalPoint rejects signs and thousands separators.
                if (!String.IsNullOrEmpty(origin))
                {
                    var index = origin.IndexOf(',');
                    Double.TryParse(origin.Substring(0, index), NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out insertionPointX);
                    Double.TryParse(origin.Substring(index + 1), NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out insertionPointY);
                }

                _InsertionPoint = new ScreenPoint(insertionPointX, insertionPointY);

                // Find the geometry group that defines the marker shape
                Geometry geometry = Application.Current.Resources[markerType] as Geometry;

                // Parse each geometry into shapes so they can be drawn by OxyPlot
                if (geometry is GeometryGroup group)
                {
                    // Each child of a GeometryGroup is parsed on its own. A missing or
                    // non-geometry resource gives null, which parses to nothing and leaves a
                    // custom marker that draws nothing.
                    foreach (Geometry element in group.Children)
                    {
                        ParseGeometry(element);
                    }
                }
                else
                {
                    ParseGeometry(geometry);
                }
                // Scale runs once here. Each call subtracts the insertion point again, so a second
                // call would shift coordinates that have already been moved.
                Scale(scale);
            }
            else
            {
                _InsertionPoint = new ScreenPoint(0, 0);
            }
        }

        /// <summary>
        /// Geometry types other than ellipse and path geometry, including null, add nothing.
        /// </summary>
        internal void ParseGeometry(Geometry geometry)
        {
            if (geometry is EllipseGeometry ellipseGeometry)
            {
                ParseCircle(ellipseGeometry);
            }
            else if (geometry is PathGeometry pathGeometry)
            {
                ParsePath(pathGeometry);
            }

        }

        internal void Scale(double scale)
        {
            // Scale everything relative to the insertion point
            MarkerCircles?.ForEach(c =>
            {
                // Example: with insertion point 50,50 and scale 0.1, a center at 60,40 moves to
                // 1,-1 and radius 20 becomes 2.
                c.Center = new ScreenPoint(scale * (c.Center.X - _InsertionPoint.X), scale * (c.Center.Y - _InsertionPoint.Y));
                c.Radius *= scale;
            });

            if (MarkerOutlines?.Any() == true)
            {
                foreach (var outline in MarkerOutlines)
                {
                    for (var i = 0; i < outline?.Count; i++)
                    {
                        var originalPoint = outline[i];
                        outline[i] = new ScreenPoint(scale * (originalPoint.X - _InsertionPoint.X), scale * (originalPoint.Y - _InsertionPoint.Y));
                    }
                }
            }
            // Segments are rebuilt after the outlines move, so they match the scaled coordinates.
            UpdateMarkerSegments();
        }

        /// <summary>
        /// Circles use markerFill and markerStroke, while outlines are stroked only, with
        /// markerStroke.
        /// </summary>
        internal void Draw(IRenderContext renderContext, ScreenPoint point, double markerSize, OxyColor markerFill, OxyColor markerStroke, double markerStrokeThickness)
        {
            if (MarkerType == MarkerType.Custom)
            {
                if (MarkerCircles?.Any() == true)
                {
                    foreach (var circle in MarkerCircles)
                    {
                        // Continuing the example, marker size 5 at screen point 200,100 puts that
                        // center at 205,95 with radius 10.
                        var center = new ScreenPoint(point.X + circle.Center.X * markerSize, point.Y + circle.Center.Y * markerSize);
                        renderContext.DrawCircle(center, circle.Radius * markerSize, markerFill, markerStroke, markerStrokeThickness, EdgeRenderingMode.Adaptive);
                    }
                }

                if (MarkerOutlines?.Any() == true)
                {
                    foreach (var outline in MarkerOutlines)
                    {
                        var n = outline.Count;
                        if (n > 1)
                        {
                            var pts = new List<ScreenPoint>();
                            for(var i = 0; i < n; ++i)
                            {
                                var s = new ScreenPoint(point.X + markerSize * outline[i].X, point.Y + markerSize * outline[i].Y);
                                pts.Add(s);
                                // DrawLineSegments reads the list as independent pairs, so an
                                // outline a,b,c becomes a,b,b,c. Interior points are added twice
                                // and the two ends once, for 2n-2 entries.
                                if(i > 0 && i < n-1)
                                {
                                    pts.Add(s);
                                }

                            }
                            // Draw an outline containing line segments by duplicating the points in the list
                            renderContext.DrawLineSegments(pts, markerStroke, markerStrokeThickness, EdgeRenderingMode.Adaptive);
                        }
                    }
                }
            }
            else
            {
                // Built-in shapes ignore the parsed outlines, and null is passed as the custom
                // outline.
                renderContext.DrawMarker(point, MarkerType, null, markerSize, markerFill, markerStroke, markerStrokeThickness, EdgeRenderingMode.Adaptive);
            }
        }
    }
}
