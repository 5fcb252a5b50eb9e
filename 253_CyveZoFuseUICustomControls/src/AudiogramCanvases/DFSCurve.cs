using System.Windows;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    public class DFSCurve : ChartBaseCurveCanvas
    {
        #region Constructor
        public DFSCurve(UICurve uiCurve, ChartCanvasProperties canvasProps)
            : base(uiCurve)
        {
            SetCanvasProperties(canvasProps);
        }
        #endregion

        #region Draw Implementation
        // Reference Implementation for Complex Canvases, DFSCurve -> since we will most likely need to descend
        //   parse down to a BaseChartShape completely defined for the canvas
        //   for most of the cases 
        //
        public override void Draw(ChartCtrlProperties props)
        {
            // A zero-width chart cannot be mapped to pixels; the old children are kept as they
            // are.
            if (props.MainChartWidth == 0)
            {
                return;
            }
            
            //
            // clean up from previous pass:
            // 
            Children.Clear();
            
            // ensure we have at least 2 points and Gain or Attenuation is not ZERO
            if (!OkayToDraw())
            {
                // Children were already cleared, so a curve that fails the check leaves the canvas
                // empty.
                return;
            }          
  
            // once the values are validated then now create the DFS Figure.
            // Create the DFSPolygon which is more than just the list of
            // DFS points, it is a complete closed polygon that will be filled.
            // Only used UIPoints created NOT from Default values but from real values

            Children.Add(GetDFSPolygon(props));
        }
        #endregion

        #region Private Methods
        private Polygon GetDFSPolygon(ChartCtrlProperties props)
        {
            Polygon polyDFS = new Polygon();

            if (props.IsEnabled)
            {
                polyDFS.Stroke = Stroke;
            }
            else
            {
                polyDFS.Stroke = SystemColors.InactiveBorderBrush;
            }
            
            ApplyCanvasProperties(polyDFS);

            #region Calculate the endpoints to be on the x-axis
            // Start at the extreme values so the first real point replaces both bounds.
            double FrequencyOfLeftmostPoint = double.MaxValue;
            double FrequencyOfRightmostPoint = double.MinValue;            
            foreach (UICurvePoint pt in _UICurve.UIPoints)
            {
                // Points whose intensity is double.MinValue count as unset and are left out of
                // both the outline and the frequency range.
                if (pt.Intensity > double.MinValue)
                {
                    if (pt.Frequency < FrequencyOfLeftmostPoint)
                        FrequencyOfLeftmostPoint = pt.Frequency;
                    if (pt.Frequency > FrequencyOfRightmostPoint)
                        FrequencyOfRightmostPoint = pt.Frequency;

                    // Adding the curve points in its order
                    Point curvePoint = new Point(ChartMathLib.ConvertHzToX(pt.Frequency, props), ChartMathLib.ConvertdBToY(pt.Intensity, props));
                    polyDFS.Points.Add(curvePoint);
                }
            }

            // These two points drop the ends of the curve down to the chart's edge, so the filled
            // area runs from the curve to that edge.
            Point StartEndPoint;
            Point StartEndPoint1;

            // Default DFS is from minIntensity to MaxIntensity, inverted y-axis
            if (props.YAxis_Bottom_dB < props.YAxis_Top_dB)
            {
                StartEndPoint =
                    new Point(ChartMathLib.ConvertHzToX(FrequencyOfLeftmostPoint, props),
                              ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
                StartEndPoint1 =
                    new Point(ChartMathLib.ConvertHzToX(FrequencyOfRightmostPoint, props),
                              ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));
            }
            else
            {
                StartEndPoint =
                    new Point(ChartMathLib.ConvertHzToX(FrequencyOfLeftmostPoint, props),
                              ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
                StartEndPoint1 =
                    new Point(ChartMathLib.ConvertHzToX(FrequencyOfRightmostPoint, props),
                              ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));

            }

            // End of DFS Polygon is always at the points. In other words,
            // The ROLE of these two point is i) to define the endpoints of the
            // DFS on the right side, and ii) to close the DFS polygon so that it
            // can be filled with the brush
            polyDFS.Points.Add(StartEndPoint1);
            // Added right-then-left after the curve points, which run left to right, so the
            // outline closes without crossing itself.
            polyDFS.Points.Add(StartEndPoint);
            

            #endregion

            return polyDFS;
        }

        /// <summary>
        /// Overwrites the stroke chosen in GetDFSPolygon with this canvas's Stroke, so the disabled
        /// brush does not show.
        /// </summary>
        private void ApplyCanvasProperties(Polygon theDFSCurve)
        {
            theDFSCurve.Fill = Fill;
            theDFSCurve.Stroke = Stroke;
            theDFSCurve.Opacity = Opacity;
            theDFSCurve.ToolTip = ToolTip;
        }

        #endregion
        
    }
}
