using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    public class PolygonCanvas : ChartBasePolygonCanvas
    {
        #region Constructor
        public PolygonCanvas(PointCollection pc, ChartCanvasProperties canvasProps)
            : base(pc)
        {
            SetCanvasProperties(canvasProps);
        }
        #endregion

        #region Draw Implementation
        // Reference Implementation for Complex Canvases, masking curve -> since we will most likely need to descend
        // parse down to a BaseChartShape completely defined for the canvas
        // for most of the cases 
        //
        public override void Draw(ChartCtrlProperties props)
        {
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
                return;
            }

            // once the values are validated then now create the masking Figure.
            // Create the maskingPolygon which is more than just the list of
            // masking points, it is a complete closed polygon that will be filled.
            // Only used UIPoints created NOT from Default values but from real values
            Polygon maskingPolygon = GetPolygon(props, _PC);
            // Children were cleared above, so when no polygon can be built the canvas stays empty.
            if (maskingPolygon != null) Children.Add(maskingPolygon);
        }
        #endregion

        #region Private Methods
        private Polygon GetPolygon(ChartCtrlProperties props, PointCollection pc)
        {
            // No point collection means there is nothing to draw, so the caller adds nothing.
            if (pc == null)
                return null;

            Polygon polygon = ConvertPointCollectionToPolygon(props, pc);

            // The conversion may fail to produce a polygon; that case is also handled by drawing
            // nothing.
            if (polygon == null)
                return null;

            ApplyCanvasProperties(polygon);

            return polygon;
        }

        #endregion
    }
}
