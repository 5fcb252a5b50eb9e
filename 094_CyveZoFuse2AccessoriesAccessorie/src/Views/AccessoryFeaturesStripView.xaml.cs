using System.Windows.Controls;
using CyveZo.Fuse2.Accessories.Accessories.ViewModels;

namespace CyveZo.Fuse2.Accessories.Accessories.Views
{
    /// <summary>
    /// Shown in the AccessoryFeaturesStrip region.
    /// </summary>
    public partial class AccessoryFeaturesStripView : ContentPresenter
    {
        public AccessoryFeaturesStripView(AccessoryFeaturesStripViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
