using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// Shown in the AccessoryCenter region.
    /// </summary>
    public partial class AccessoriesCenterView : ContentPresenter
    {
        public AccessoriesCenterView(AccessoriesCenterViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
