/*
 * Draws a curve as one closed, styled polygon that spans a fixed frequency range. The first
 * point's intensity is extended left to MIN_FREQUENCY and the last point's intensity right to
 * MAX_FREQUENCY. The shape is then closed along the chart's bottom dB value. Styling comes from
 * the canvas properties given to the constructor, and the stroke becomes the system inactive
 * border brush when the chart is disabled.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    /// <summary>
    /// Represents a filled in curve that is solid.
    /// </summary>
    public class HearingAreaCurve : ChartShadedCurveCanvas
    {
        /// <summary>
        /// This field has no initializer and is not set in the constructor, so it holds 0.0.
        /// </summary>
        readonly private double MIN_FREQUENCY;
        readonly private double MAX_FREQUENCY = 12000.0;

        public HearingAreaCurve(UICurve uiCurve, ShadeDirection direction, ChartCanvasProperties canvasProps) :
            base(uiCurve, direction, true)
        {
            SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // Returning before Children.Clear leaves the previous drawing on screen while the
            // chart width is zero.
            if (props.MainChartWidth == 0)
                return;

            Children.Clear();

            if (!OkayToDraw())
                return;

            this.Children.Add(GetHearingAreaPolygon(props));
        }

        private Polygon GetHearingAreaPolygon(ChartCtrlProperties props)
        {
            Polygon ret = new Polygon();

            // With no points, Draw still adds an empty polygon, so nothing visible is drawn.
            if (_UICurve == null
                || _UICurve.UIPoints == null
                || _UICurve.UIPoints.Count < 1)
            {
                return ret;
            }

            if (props.IsEnabled)
            {
                ret.Stroke = Stroke;
            }
            else
            {
                ret.Stroke = SystemColors.InactiveBorderBrush;
            }

            ApplyCanvasProperties(ret);

            // Example: points (250 Hz, 20 dB) and (8000 Hz, 40 dB) give the vertices (0, 20),
            // (250, 20), (8000, 40), (12000, 40), (12000, bottom) and (0, bottom). Each vertex is
            // converted to pixels by CreatePoint.
            ret.Points.Add(CreatePoint(MIN_FREQUENCY, _UICurve.UIPoints.First().Intensity, props));
            foreach (UICurvePoint point in _UICurve.UIPoints)
                ret.Points.Add(CreatePoint(point.Frequency, point.Intensity, props));
            ret.Points.Add(CreatePoint(MAX_FREQUENCY, _UICurve.UIPoints.Last().Intensity, props));
            ret.Points.Add(CreatePoint(MAX_FREQUENCY, props.YAxis_Bottom_dB, props));
            ret.Points.Add(CreatePoint(MIN_FREQUENCY, props.YAxis_Bottom_dB, props));

            return ret;
        }

        private Point CreatePoint(double frequency, double intensity, ChartCtrlProperties props)
        {
            return new Point(ChartMathLib.ConvertHzToX(frequency, props),
                             ChartMathLib.ConvertdBToY(intensity, props));
        }
    }
}
