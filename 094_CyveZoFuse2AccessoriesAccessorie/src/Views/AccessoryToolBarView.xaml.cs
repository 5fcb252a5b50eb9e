using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// Shown in the AccessoryToolBar region.
    /// </summary>
    public partial class AccessoryToolBarView : ContentPresenter
    {
        public AccessoryToolBarView(AccessoryToolBarViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
