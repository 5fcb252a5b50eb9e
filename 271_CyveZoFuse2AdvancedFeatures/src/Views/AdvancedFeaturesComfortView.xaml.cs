using System.Windows.Controls;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    /// <summary>
    /// The advanced features' comfort page (the "Comfort" navigation item), on the view model that
    /// filters the features by the page selected.
    /// </summary>
    public partial class AdvancedFeaturesComfortView : ContentPresenter
    {
        public AdvancedFeaturesComfortView(AdvancedFeaturesViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
