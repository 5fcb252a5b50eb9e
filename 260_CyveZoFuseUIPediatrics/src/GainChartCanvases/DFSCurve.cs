using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;
using System.Windows.Shapes;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// DFS curve is the curve that consists of the points that the PedCentralAnchorPanel has passed to it
    /// in the predicted gain chart.
    /// </summary>
    public class DFSCurve : ChartBaseCurveCanvas
    {
        /// <summary>
        /// Constructor for DFSCurve canvas.
        /// Sets the canvas properties for the curve.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        /// <param name="canvasProps">Properties object describing how to draw this canvas.</param>
        public DFSCurve(UICurve uiCurve, ChartCanvasProperties canvasProps) :base(uiCurve)
        {
            SetCanvasProperties(canvasProps);
        }

        /// <summary>
        /// Draws the DFSCurve onto the canvas.
        /// </summary>
        public override void Draw(ChartCtrlProperties props)
        {
            // A zero-width chart has no room to draw, so the previous shapes are left in place
            // rather than cleared.
            if (Math.Abs(props.MainChartWidth) < double.Epsilon)
            {
                return;
            }

            // Clearing before the visibility check means a hidden curve removes whatever was drawn
            // last time.
            Children.Clear();
            if (!OkayToDraw())
            {
                return;
            }

            Children.Add(GetDFSPolygon(props));
        }

        /// <summary>
        /// Given the current chart properties, this method generates a Polygon
        /// shading the DFS Curve as it should be according to its source data.
        /// </summary>
        /// <param name="props">Properties describing how to draw the curve.</param>
        /// <returns>A Polygon shading the DFS curve.</returns>
        private Polygon GetDFSPolygon(ChartCtrlProperties props)
        {
            // Get the curve
            var dfsCurve = new Polygon();

            // Set its color
            if (props.IsEnabled)
            {
                // This stroke is overwritten by ApplyCanvasProperties just below, so the disabled
                // brush never survives.
                dfsCurve.Stroke = Stroke;
            }
            else
            {
                dfsCurve.Stroke = SystemColors.InactiveBorderBrush;
            }
            ApplyCanvasProperties(dfsCurve);

            // Add the prediction curve points
            var minFreq = double.MaxValue;
            var maxFreq = double.MinValue;
            // Points with an Intensity of double.MinValue are skipped, so they do not add to the
            // outline or to the frequency range.
            foreach (var curvePoint in _UICurve.UIPoints)
            {
                if (curvePoint.Intensity > double.MinValue)
                {
                    if (curvePoint.Frequency < minFreq)
                    {
                        minFreq = curvePoint.Frequency;
                    }
                    if (curvePoint.Frequency > maxFreq)
                    {
                        maxFreq = curvePoint.Frequency;
                    }
                    Point p = new Point(ChartMathLib.ConvertHzToX(curvePoint.Frequency, props),
                        ChartMathLib.ConvertdBToY(curvePoint.Intensity, props));
                    dfsCurve.Points.Add(p);
                }
            }
            // With no valid points, minFreq stays at double.MaxValue and maxFreq at
            // double.MinValue, and both closing points are converted from those values.
            Point dfsBottomLeft;
            Point dfsBottomRight;
            // The polygon is closed along whichever dB axis end holds the larger value, so the
            // shading runs toward higher dB whichever way the axis is oriented.
            if (props.YAxis_Bottom_dB < props.YAxis_Top_dB)
            {
                dfsBottomLeft = new Point(ChartMathLib.ConvertHzToX(minFreq, props), ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
                dfsBottomRight = new Point(ChartMathLib.ConvertHzToX(maxFreq, props), ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
            }
            else
            {
                dfsBottomLeft = new Point(ChartMathLib.ConvertHzToX(minFreq, props), ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
                dfsBottomRight = new Point(ChartMathLib.ConvertHzToX(maxFreq, props), ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
            }
            // The right corner goes first so the outline runs from the last curve point down,
            // across and back to the first point without crossing itself.
            dfsCurve.Points.Add(dfsBottomRight);

            // Connect the ends of the prediction curve with the chart axes
            dfsCurve.Points.Add(dfsBottomLeft);

            // Return the final curve
            return dfsCurve;
        }

        /// <summary>
        /// Assigns CanvasProperties to the Polygon instance.
        /// </summary>
        /// <param name="theDFSCurve"></param>
        private void ApplyCanvasProperties(Polygon theDFSCurve)
        {
            theDFSCurve.Fill = Fill;
            theDFSCurve.Stroke = Stroke;
            theDFSCurve.Opacity = Opacity;
            theDFSCurve.ToolTip = ToolTip;
        }
    }
}
