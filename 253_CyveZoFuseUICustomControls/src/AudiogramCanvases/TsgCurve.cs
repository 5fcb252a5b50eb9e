/*
 * Draws a curve as a half-transparent gray filled polygon outlined with the curve's own stroke,
 * then lays two 3-pixel white line polygons over it. One is vertical, at the smallest X. The other
 * is horizontal, at the smallest or largest Y depending on the shade direction. Draw builds the
 * area with GetCurveArea, which appends two base points at the intensity limit picked by the
 * direction, then restyles it and adds the covers. The two cover polygons are fields that are
 * reused, and their points are rebuilt on every draw. All four extremum helpers start from 0
 * rather than from the first point.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using Point = System.Windows.Point;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    /// <summary>
    /// Represents a filled in curve that has a cover over top of it.
    /// </summary>
    public class TsgCurve : ChartShadedCurveCanvas
    {
        /// <summary>
        /// These instances are reused across draws. Draw clears Children before adding them again,
        /// because an element cannot be a child of the panel twice.
        /// </summary>
        private readonly System.Windows.Shapes.Polygon _VerticalCover = new System.Windows.Shapes.Polygon();
        private readonly System.Windows.Shapes.Polygon _HorizontalCover = new System.Windows.Shapes.Polygon();

        /// <summary>
        /// The constructor sets this to true, so the curve is drawn even while the canvas is hidden
        /// unless a caller sets it to false.
        /// </summary>
        public bool DrawIfNotVisible { get; set; }

        public TsgCurve(UICurve uiCurve, ShadeDirection direction)
            : base(uiCurve, direction)
        {
            this.DrawIfNotVisible = true;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so DrawIfNotVisible is also true here before the
        /// canvas properties are applied.
        /// </summary>
        public TsgCurve(UICurve uiCurve, ShadeDirection direction, ChartCanvasProperties properties) : 
            this(uiCurve, direction)
        {
            SetCanvasProperties(properties);
        }
        public override void Draw(ChartCtrlProperties props)
        {
            if (Children == null)
            {
                return;
            }

            Children.Clear();

            // && binds tighter than ||, so this returns when the curve is null, or when
            // DrawIfNotVisible is false and the canvas is hidden.
            if (_UICurve == null ||
                !this.DrawIfNotVisible && this.IsVisible == false)
            {
                return;
            }

            System.Windows.Shapes.Polygon shadedCurve = GetCurveArea(_UICurve, props, _Direction);
            // This runs after GetCurveArea has applied the canvas properties, so the stroke,
            // thickness, fill and opacity set here replace them.
            ApplyTsgSpecificSettings(shadedCurve);

            this.Children.Add(shadedCurve);
            // The covers are added after the area, so they are drawn on top of it.
            AddVerticalCover(shadedCurve.Points);
            AddHorizontalCover(shadedCurve.Points);
        }

        public override System.Windows.Shapes.Polygon GetCurveArea(UICurve uiCurve, ChartCtrlProperties props, ShadeDirection direction)
        {
            System.Windows.Shapes.Polygon ret = new System.Windows.Shapes.Polygon();

            if (uiCurve == null)
            {
                return ret;
            }

            foreach (UICurvePoint point in uiCurve.UIPoints)
            {
                // Null points are skipped, so gaps in the list do not break the outline.
                if (point == null)
                {
                    continue;
                }
                Point curvePoint = new Point(
                ChartMathLib.ConvertHzToX(point.Frequency, props),
                ChartMathLib.ConvertdBToY(point.Intensity, props));

                ret.Points.Add(curvePoint);
            }

            AddAdditionalPoints(props, direction, ret);
            ApplyCanvasProperties(ret);

            return ret;
        }

        private static void AddAdditionalPoints(ChartCtrlProperties props, ShadeDirection direction, System.Windows.Shapes.Polygon curveArea)
        {
            if (curveArea != null && curveArea.Points != null)
            {
                // The base line's pixel Y comes from MaxIntensity when shading to the maximum, and
                // from MinIntensity otherwise.
                double baseValue = ChartMathLib.ConvertdBToY(
                                        direction == ShadeDirection.ShadeToMaxIntensity
                                            ? props.MaxIntensity
                                            : props.MinIntensity, props);

                // The right base point sits at the largest X among the curve points. The left base
                // point is at X = 0, the canvas edge, not at the first point. Example: curve X
                // values from 40 to 600 give the points (600, base) and (0, base).
                Point lowerRightPoint = new Point(XMax(curveArea.Points), baseValue);
                curveArea.Points.Add(lowerRightPoint);

                Point lowerLeftPoint = new Point(0.0f, baseValue);
                curveArea.Points.Add(lowerLeftPoint);
            }
        }

        private void ApplyTsgSpecificSettings(System.Windows.Shapes.Polygon shadedCurve)
        {
            if (shadedCurve != null && _UICurve != null)
            {
                shadedCurve.StrokeThickness = 2.0d;
                shadedCurve.Stroke = _UICurve.CurveStroke;
                // Resets the whole canvas's opacity as well as the polygon's, so any opacity
                // applied to the canvas is overridden.
                Opacity = 1.0d;
                shadedCurve.Opacity = 1.0d;
                shadedCurve.Fill = new SolidColorBrush(Colors.Gray) { Opacity = 0.5 };
            }
        }

        /// <summary>
        /// Because GetCurveArea always adds a point at X = 0, XMin returns 0 whenever no X is
        /// negative. The cover then runs along the left edge, from YMin to YMax.
        /// </summary>
        private void AddVerticalCover(PointCollection parentPoints)
        {
            VerifyOrThrow();

            _VerticalCover.Points.Clear();
            _VerticalCover.Points.Add(new Point(XMin(parentPoints), YMin(parentPoints)));
            _VerticalCover.Points.Add(new Point(XMin(parentPoints), YMax(parentPoints)));

            _VerticalCover.StrokeThickness = 3.0d;
            _VerticalCover.Opacity = 1.0d;
            _VerticalCover.Stroke = new SolidColorBrush(Colors.White);

            this.Children.Add(_VerticalCover);
        }

        private void AddHorizontalCover(PointCollection parentPoints)
        {
            VerifyOrThrow();

            _HorizontalCover.Points.Clear();

            // ShadeToMaxIntensity covers the edge at the largest Y. Any other direction covers the
            // edge at the smallest Y.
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

            _HorizontalCover.StrokeThickness = 3.0d;
            _HorizontalCover.Opacity = 1.0d;
            _HorizontalCover.Stroke = new SolidColorBrush(Colors.White);

            this.Children.Add(_HorizontalCover);
        }

        private static double YMax(PointCollection points)
        {
            // Starting at 0 means a set of all-negative Y values yields 0.
            double ret = 0.0f;
            foreach (var p in points)
            {
                if (p.Y > ret)
                {
                    ret = p.Y;
                }
            }
            return ret;
        }

        private static double YMin(PointCollection points)
        {
            // Starting at 0 means the result is never above 0. Example: Y values 40, 90 and 150
            // give 0.
            double ret = 0.0f;
            foreach (var p in points)
            {
                if (p.Y < ret)
                {
                    ret = p.Y;
                }
            }
            return ret;
        }

        private static double XMax(PointCollection points)
        {
            // Starting at 0 means a set of all-negative X values yields 0.
            double ret = 0.0f;
            foreach (var p in points)
            {
                if (p.X > ret)
                {
                    ret = p.X;
                }
            }
            return ret;
        }

        private static double XMin(PointCollection points)
        {
            // Starting at 0 means the result is never above 0. Example: X values 0, 40 and 600
            // give 0.
            double ret = 0.0f;
            foreach (var p in points)
            {
                if (p.X < ret)
                {
                    ret = p.X;
                }
            }
            return ret;
        }

        /// <summary>
        /// Called before each cover is rebuilt. It throws InvalidOperationException if either
        /// cover, or either cover's point collection, is null.
        /// </summary>
        private void VerifyOrThrow()
        {
            if (_HorizontalCover == null || 
                _VerticalCover == null || 
                _HorizontalCover.Points == null || 
                _VerticalCover.Points == null)
            {
                throw new InvalidOperationException("Violated class invariants: Cannot perform TsgCurve operations with null underlying members.");
            }
        }
    }
}
