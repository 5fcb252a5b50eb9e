using System.Windows;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// A ChartShadedCurveCanvas that represents amplification gain and instrument access.
    /// 
    /// Gain needs to be shaded up, not down.
    /// </summary>
    public class MaxGainCurve : ChartShadedCurveCanvas
    {
        /// <summary>
        /// Constructor for MaxGainCurve canvas.
        /// Sets the canvas properties for the curve.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        /// <param name="direction">The direction to shade the points.</param>
        /// <param name="canvasProps">Properties object describing how to draw this canvas.</param>
        public MaxGainCurve(UICurve uiCurve, ShadeDirection direction, ChartCanvasProperties canvasProps) :base(uiCurve, direction)
        {
            SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            Children.Clear();
            // This canvas only checks IsVisible and a null curve; the chart width is not checked
            // here.
            if (!IsVisible || _UICurve == null)
            {
                return;
            }

            // The area is rebuilt from the curve on each draw so that it follows the current axis
            // scaling.
            var curveArea = GetCurveArea(_UICurve, props, _Direction);
            Children.Add(curveArea);
        }

        /// <summary>
        /// Builds the shaded gain area from the curve points, closed along the farther of the two dB axis ends.
        /// </summary>
        /// <param name="uiCurve">The curve to shade.</param>
        /// <param name="props">Properties describing how to draw the curve.</param>
        /// <param name="direction">The shading direction.</param>
        /// <returns>A Polygon shading the gain curve.</returns>
        public override Polygon GetCurveArea(UICurve uiCurve, ChartCtrlProperties props, ShadeDirection direction)
        {
            var gainArea = new Polygon();
            ApplyCanvasProperties(gainArea);

            // Add the valid curve points and remember the frequency range they span
            var lowestFrequency = double.MaxValue;
            var highestFrequency = double.MinValue;
            foreach (var curvePoint in uiCurve.UIPoints)
            {
                // Points with an Intensity of double.MinValue carry no value and are left out of
                // both the outline and the frequency span.
                if (curvePoint.Intensity > double.MinValue)
                {
                    if (curvePoint.Frequency < lowestFrequency)
                    {
                        lowestFrequency = curvePoint.Frequency;
                    }
                    if (curvePoint.Frequency > highestFrequency)
                    {
                        highestFrequency = curvePoint.Frequency;
                    }
                    gainArea.Points.Add(new Point(ChartMathLib.ConvertHzToX(curvePoint.Frequency, props),
                        ChartMathLib.ConvertdBToY(curvePoint.Intensity, props)));
                }
            }

            // Close the area along the axis end
            double closingY;
            // The area is closed at the larger dB end of the axis, which shades the gain upward
            // whichever way the axis is oriented.
            if (props.YAxis_Bottom_dB < props.YAxis_Top_dB)
            {
                closingY = ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props);
            }
            else
            {
                closingY = ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props);
            }
            // Highest frequency first, then lowest, so the closing edge does not cross the curve;
            // with no valid points both frequencies remain at their double extremes.
            gainArea.Points.Add(new Point(ChartMathLib.ConvertHzToX(highestFrequency, props), closingY));
            gainArea.Points.Add(new Point(ChartMathLib.ConvertHzToX(lowestFrequency, props), closingY));

            return gainArea;
        }
    }
}
