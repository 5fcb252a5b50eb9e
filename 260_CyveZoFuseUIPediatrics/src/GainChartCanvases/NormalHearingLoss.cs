using System;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// A ChartShadedCurveCanvas that represents the normal hearing loss shading.
    /// </summary>
    public class NormalHearingLoss : ChartShadedCurveCanvas
    {
        /// <summary>
        /// Constructor for NormalHearingLoss canvas.
        /// </summary>
        /// <param name="uiCurve">The UICurve underlying this Canvas.</param>
        /// <param name="canvasProps">Properties object describing how to draw this canvas.</param>
        public NormalHearingLoss(UICurve uiCurve, ChartCanvasProperties canvasProps) :base(uiCurve, ShadeDirection.ShadeToMinIntensity, true)
        {
            SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // A zero-width chart returns before Children.Clear, so the earlier shading remains on
            // screen.
            if (Math.Abs(props.MainChartWidth) < double.Epsilon)
            {
                return;
            }

            // Children are cleared before OkayToDraw is checked, so when drawing is not allowed
            // the area is removed.
            Children.Clear();
            if (!OkayToDraw())
            {
                return;
            }

            Children.Add(GetCurveArea(_UICurve, props, _Direction));
        }
    }
}
