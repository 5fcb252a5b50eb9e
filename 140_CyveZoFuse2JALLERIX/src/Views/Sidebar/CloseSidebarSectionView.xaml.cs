using System.Windows.Controls;
using CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar;

namespace CyveZo.Fuse2.JALLERIX.Views.Sidebar
{
    /// <summary>
    /// The button of the opened sidebar that closes it.
    /// </summary>
    public partial class CloseSidebarSectionView : UserControl
    {
        public CloseSidebarSectionView(CloseSidebarSectionViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
