/*
 * Chart layer that shades the area between its curve and the chart's minimum intensity, rebuilt on
 * each Draw.
 */
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using System.Windows;

namespace CyveZo.Fuse.InSitu
{
    public class NoiseFloor : ChartShadedCurveCanvas
    {
        public NoiseFloor(UICurve uiCurve, ChartCanvasProperties canvasProps)
            : base(uiCurve, ShadeDirection.ShadeToMinIntensity, true)
        {
            this.SetCanvasProperties(canvasProps);
        }

        public override void Draw(ChartCtrlProperties props)
        {
            // Does nothing at zero chart width. Clearing happens before OkayToDraw, so a refused
            // draw leaves the layer blank.
            if ((props.MainChartWidth == 0))
                return;

            this.Children.Clear();

            if (!this.OkayToDraw())
                return;

            this.Children.Add(this.GetCurveArea(_UICurve, props, _Direction));
        }
    }
}
