using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.Views
{
    /// <summary>
    /// The TSG chart's default view: the right and left ears' charts side by side.
    /// </summary>
    public partial class DefaultTsgChartView : UserControl
    {
        public DefaultTsgChartView()
        {
            InitializeComponent();
        }
    }
}
