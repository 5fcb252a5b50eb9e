/*
 * Renders a curve as one filled polygon that closes against the chart's dB limit with the higher
 * value. This is whichever of YAxis_Top_dB and YAxis_Bottom_dB is larger. Draw clears the canvas
 * and rebuilds the shape on each call. The override of GetCurveArea skips points whose intensity
 * equals double.MinValue. It also tracks the lowest and highest frequency among the kept points,
 * so the closing edge spans only the range that has data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    /// <summary>
    /// Represents a filled in curve that is solid.
    /// </summary>
    public class MaxGainCurve : ChartShadedCurveCanvas
    {
        public MaxGainCurve(UICurve uiCurve, ShadeDirection direction, ChartCanvasProperties canvasProps) : 
            base(uiCurve, direction)
        {
            SetCanvasProperties(canvasProps);
        }
        
        public override void Draw(ChartCtrlProperties props)
        {
            Children.Clear();

            // Children were already cleared, so a hidden canvas or a missing curve shows nothing.
            if (!IsVisible ||
                _UICurve == null)
            {
                return;
            }

            Polygon shadedCurve = GetCurveArea(_UICurve, props, _Direction);

            Children.Add(shadedCurve);
        }

        public override Polygon GetCurveArea(UICurve uiCurve, ChartCtrlProperties props, ShadeDirection direction)
        {
            Polygon ret = new Polygon();

            ApplyCanvasProperties(ret);
            
            // These start at opposite extremes so the first kept point sets both values. If no
            // point is kept, the sentinels reach the X conversion unchanged.
            double minFrequency = double.MaxValue;
            double maxFrequency = double.MinValue;
            
            foreach (UICurvePoint point in uiCurve.UIPoints)
            {
                // A point at double.MinValue is left out of both the outline and the frequency
                // span.
                if (point.Intensity > double.MinValue)
                {
                    if (point.Frequency < minFrequency)
                        minFrequency = point.Frequency;
                    if (point.Frequency > maxFrequency)
                        maxFrequency = point.Frequency;

                    Point curvePoint = new Point(
                        ChartMathLib.ConvertHzToX(point.Frequency, props),
                        ChartMathLib.ConvertdBToY(point.Intensity, props));
                    
                    ret.Points.Add(curvePoint);
                }
            }

            Point startingPoint;
            Point endingPoint;
            // Example: with a top of -10 dB and a bottom of 120 dB, 120 is not below -10, so the
            // shape closes at 120 dB. With the axis reversed, it closes at the top value instead.
            if (props.YAxis_Bottom_dB < props.YAxis_Top_dB) {
                startingPoint = new Point(ChartMathLib.ConvertHzToX(minFrequency, props), ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
                endingPoint = new Point(ChartMathLib.ConvertHzToX(maxFrequency, props), ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
            } else {
                startingPoint = new Point(ChartMathLib.ConvertHzToX(minFrequency, props), ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
                endingPoint   = new Point(ChartMathLib.ConvertHzToX(maxFrequency, props), ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
            }

            // The ending corner is added before the starting corner. When the points are in
            // ascending frequency, the outline runs down from the last point, back along the
            // closing edge, and implicitly up to the first point.
            ret.Points.Add(endingPoint);
            ret.Points.Add(startingPoint);

            return ret;
        }
    }
}
