using System;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// A ChartShadedCurveCanvas that represents a target MPO.
    /// </summary>
    public class TargetMpoDisplay : ChartShadedCurveCanvas
    {
        /// <summary>
        /// Constructor for TargetMpoDisplay canvas.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        /// <param name="canvasProps">Properties object describing how to draw this canvas.</param>
        public TargetMpoDisplay(UICurve uiCurve, ChartCanvasProperties canvasProps) :base(uiCurve, ShadeDirection.ShadeToMaxIntensity, true)
        {
            SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // Drawing is skipped for a zero-width chart before clearing, so the previous drawing
            // remains.
            if (Math.Abs(props.MainChartWidth) < double.Epsilon)
            {
                return;
            }

            // Clearing comes first so that a failed OkayToDraw check leaves the canvas empty.
            Children.Clear();
            if (!OkayToDraw())
            {
                return;
            }

            Children.Add(GetCurveArea(_UICurve, props, _Direction));
        }
    }
}
