using System.Windows.Controls;
using CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar;

namespace CyveZo.Fuse2.JALLERIX.Views.Sidebar
{
    /// <summary>
    /// The icon of the closed sidebar that opens it.
    /// </summary>
    public partial class OpenSidebarIconView : UserControl
    {
        public OpenSidebarIconView(OpenSidebarIconViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
