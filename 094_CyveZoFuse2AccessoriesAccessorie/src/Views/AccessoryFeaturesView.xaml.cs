using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// Shown in the AccessoryFeatures region.
    /// </summary>
    public partial class AccessoryFeaturesView : ContentPresenter
    {
        public AccessoryFeaturesView(AccessoryFeaturesViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
