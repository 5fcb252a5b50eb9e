using System;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// A ChartShadedCurveCanvas that represents the maximum MPO limit.
    /// </summary>
    public class MaximumMpoDisplay : ChartShadedCurveCanvas
    {
        /// <summary>
        /// Constructor for MaximumMpoDisplay canvas.
        /// Sets the canvas properties for the curve.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        /// <param name="canvasProps">Properties object describing how to draw this canvas.</param>
        public MaximumMpoDisplay(UICurve uiCurve, ChartCanvasProperties canvasProps) :base(uiCurve, ShadeDirection.ShadeToMaxIntensity, true)
        {
            SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // Drawing is skipped for a zero-width chart before clearing, so existing shapes are
            // kept until a usable size arrives.
            if (Math.Abs(props.MainChartWidth) < double.Epsilon)
            {
                return;
            }

            // Clearing comes before OkayToDraw so that a curve that may not be drawn leaves
            // nothing behind.
            Children.Clear();
            if (!OkayToDraw())
            {
                return;
            }

            Children.Add(GetCurveArea(_UICurve, props, _Direction));
        }
    }
}
