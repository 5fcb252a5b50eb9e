/*
 * Plain holders that pair a chart title and subtitle with a thumb element, plus either one chart
 * or a left/right pair. Thumb, RightChart and LeftChart are fields rather than properties, so WPF
 * property-path bindings cannot reach them.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class ChartBaseContainer
    {
        public ObjectName Title { get; set; }
        public ObjectName SubTitle { get; set; }
        public System.Windows.UIElement Thumb;
    }
    public class ChartDualContainer : ChartBaseContainer
    {
        public ADLChartBase RightChart;
        public ADLChartBase LeftChart;

        
    }
    public class ChartSingleContainer : ChartBaseContainer
    {
        public ADLChartBase Chart { get; set; }

       
    }
}
