/*
 * Draws a threshold-specific gain area as a closed polygon and overlays two white three-pixel
 * lines on it. Draw clears the canvas and builds the area in GetCurveArea, which maps each Hz/dB
 * point to chart coordinates and appends two closing points at the max or min intensity, chosen by
 * the shade direction. It then overrides the stroke, opacity and fill, and adds a vertical and a
 * horizontal cover line. The two cover polygons are fields reused by every Draw: their points are
 * cleared and refilled, and they are added after the area so they render on top of it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// A ChartShadedCurveCanvas that represents the shaded area of a threshold specific gain calculation.
    /// </summary>
    public class TsgCurve : ChartShadedCurveCanvas
    {
        /// <summary>
        /// Choose whether to draw the curve if it is marked invisible.
        /// </summary>
        public bool DrawIfNotVisible { get; set; }

        /// <summary>
        /// Readonly and created once, so each Draw must clear their points before refilling them or
        /// the lines would pile up.
        /// </summary>
        private readonly Polygon _VerticalCover = new Polygon();
        private readonly Polygon _HorizontalCover = new Polygon();

        /// <summary>
        /// Constructor for TsgCurve canvas.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        public TsgCurve(UICurve uiCurve, ShadeDirection direction) : base(uiCurve, direction)
        {
            // Defaults to true, so a curve marked invisible is still drawn unless a caller sets
            // this to false.
            DrawIfNotVisible = true;
        }

        /// <summary>
        /// TsgCurve constructor.
        /// </summary>
        public TsgCurve(UICurve uiCurve, ShadeDirection direction, ChartCanvasProperties properties) : this(uiCurve, direction)
        {
            // The chained constructor runs first, so DrawIfNotVisible is already true when the
            // canvas properties are applied.
            SetCanvasProperties(properties);
        }

        /// <summary>
        /// Draws the TsgCurve onto the canvas.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the underlying members are corrupt. (Class invariant)</exception>
        public override void Draw(ChartCtrlProperties props)
        {
            if (Children == null)
            {
                return;
            }

            // Clearing comes before the null and visibility checks, so an earlier drawing is
            // removed even when this call draws nothing.
            Children.Clear();

            if (_UICurve == null)
            {
                return;
            }

            // Drawing is skipped only when both flags say so; an invisible curve is still drawn
            // while DrawIfNotVisible is true.
            if (!DrawIfNotVisible && !IsVisible)
            {
                return;
            }

            // The cover lines read the finished area's points, including the two closing points,
            // so they must be built after GetCurveArea.
            var curveArea = GetCurveArea(_UICurve, props, _Direction);
            ApplyTsgSpecificSettings(curveArea);
            Children.Add(curveArea);
            AddVerticalCover(curveArea.Points);
            AddHorizontalCover(curveArea.Points);
        }

        /// <summary>
        /// Get the filled in area of the curves, which is the shadowed area beneath the farthest of the two.
        /// </summary>
        /// <returns>A Polygon representing the curve area.</returns>
        public override Polygon GetCurveArea(UICurve uiCurve, ChartCtrlProperties props, ShadeDirection direction)
        {
            var curveArea = new Polygon();
            if (uiCurve == null)
            {
                return curveArea;
            }

            foreach (var curvePoint in uiCurve.UIPoints)
            {
                // Null points are skipped; every other point is plotted, whatever its intensity.
                if (curvePoint == null)
                {
                    continue;
                }
                var p = new Point(ChartMathLib.ConvertHzToX(curvePoint.Frequency, props),
                    ChartMathLib.ConvertdBToY(curvePoint.Intensity, props));
                curveArea.Points.Add(p);
            }

            AddAdditionalPoints(props, direction, curveArea);
            // Draw later overwrites the stroke, opacity and fill set here through
            // ApplyTsgSpecificSettings.
            ApplyCanvasProperties(curveArea);
            return curveArea;
        }

        private static void AddAdditionalPoints(ChartCtrlProperties props, ShadeDirection direction, Polygon curveArea)
        {
            if (curveArea != null && curveArea.Points != null)
            {
                // The closing points use props.MaxIntensity when shading to max and
                // props.MinIntensity otherwise.
                var newY = ChartMathLib.ConvertdBToY(direction == ShadeDirection.ShadeToMaxIntensity ? props.MaxIntensity : props.MinIntensity, props);
                // The first closing point sits at the largest X among the curve points, and the
                // second at X 0, so the polygon closes back along one horizontal line.
                var bottomLeft = new Point(XMax(curveArea.Points), newY);
                curveArea.Points.Add(bottomLeft);
                var bottomRight = new Point(0, newY);
                curveArea.Points.Add(bottomRight);
            }
        }

        private void ApplyTsgSpecificSettings(Polygon shadedCurve)
        {
            if (shadedCurve != null && _UICurve != null)
            {
                shadedCurve.StrokeThickness = 2.0;
                shadedCurve.Stroke = _UICurve.CurveStroke;
                // The chained assignment sets this canvas's own Opacity to 1.0 as well as the
                // polygon's.
                shadedCurve.Opacity = Opacity = 1.0;
                shadedCurve.Fill = new SolidColorBrush(Colors.Gray) {Opacity = 0.5};
            }
        }

        private void AddVerticalCover(PointCollection parentPoints)
        {
            VerifyOrThrow();
            _VerticalCover.Points.Clear();
            // The line runs at the smallest X, from the smallest to the largest Y of the area's
            // points.
            _VerticalCover.Points.Add(new Point(XMin(parentPoints), YMin(parentPoints)));
            _VerticalCover.Points.Add(new Point(XMin(parentPoints), YMax(parentPoints)));
            _VerticalCover.StrokeThickness = 3.0;
            _VerticalCover.Opacity = 1.0;
            _VerticalCover.Stroke = new SolidColorBrush(Colors.White);
            Children.Add(_VerticalCover);
        }

        private void AddHorizontalCover(PointCollection parentPoints)
        {
            VerifyOrThrow();
            _HorizontalCover.Points.Clear();
            // The line sits at the largest Y when shading to max intensity and at the smallest Y
            // otherwise, spanning from the smallest to the largest X.
            if (_Direction == ShadeDirection.ShadeToMaxIntensity)
            {
                _HorizontalCover.Points.Add(new Point(XMin(parentPoints), YMax(parentPoints)));
                _HorizontalCover.Points.Add(new Point(XMax(parentPoints), YMax(parentPoints)));
            }
            else
            {
                _HorizontalCover.Points.Add(new Point(XMin(parentPoints), YMin(parentPoints)));
                _HorizontalCover.Points.Add(new Point(XMax(parentPoints), YMin(parentPoints)));
            }

            _HorizontalCover.StrokeThickness = 3.0;
            _HorizontalCover.Opacity = 1.0;
            _HorizontalCover.Stroke = new SolidColorBrush(Colors.White);
            Children.Add(_HorizontalCover);
        }

        private static double YMax(PointCollection points)
        {
            // The search starts at 0.0, so the result is never below 0: Y values 10, 40 and 25
            // give 40, and all-negative Y values give 0. YMin, XMax and XMin start at 0.0 in the
            // same way.
            var highest = 0.0;
            foreach (var p in points)
            {
                if (p.Y > highest)
                {
                    highest = p.Y;
                }
            }
            return highest;
        }

        private static double YMin(PointCollection points)
        {
            var lowest = 0.0;
            foreach (var p in points)
            {
                if (p.Y < lowest)
                {
                    lowest = p.Y;
                }
            }
            return lowest;
        }

        private static double XMax(PointCollection points)
        {
            var farthest = 0.0;
            foreach (var p in points)
            {
                if (p.X > farthest)
                {
                    farthest = p.X;
                }
            }
            return farthest;
        }

        private static double XMin(PointCollection points)
        {
            var leftmost = 0.0;
            foreach (var p in points)
            {
                if (p.X < leftmost)
                {
                    leftmost = p.X;
                }
            }
            return leftmost;
        }

        private void VerifyOrThrow()
        {
            // Both cover methods call this first, so the exception propagates out of Draw after
            // the area has already been added.
            if (_HorizontalCover == null || _VerticalCover == null || _HorizontalCover.Points == null || _VerticalCover.Points == null)
            {
                throw new InvalidOperationException("Violated class invariants: Cannot perform TsgCurve operations with null underlying members.");
            }
        }
    }
}
