using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Tsg.Views
{
    /// <summary>
    /// The TSG tool's two sides, right and left, on the tool's view model.
    /// </summary>
    public partial class TsgToolView : UserControl
    {
        public TsgToolView()
        {
            InitializeComponent();
        }
    }
}
