/*
 * Chart layer that shades the area between its curve and the chart's maximum intensity, rebuilt on
 * each Draw.
 */
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using System.Windows;

namespace CyveZo.Fuse.InSitu
{
    public class MaxHardwareOutput : ChartShadedCurveCanvas
    {
        public MaxHardwareOutput(UICurve uiCurve, ChartCanvasProperties canvasProps)
            : base(uiCurve, ShadeDirection.ShadeToMaxIntensity, true)
        {
            this.SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // Does nothing at zero chart width. Children are cleared before OkayToDraw, so a
            // refused draw leaves the layer empty.
            if ((props.MainChartWidth == 0))
                return;

            this.Children.Clear();

            if (!this.OkayToDraw())
                return;

            this.Children.Add(this.GetCurveArea(_UICurve, props, _Direction));
        }
    }
}
