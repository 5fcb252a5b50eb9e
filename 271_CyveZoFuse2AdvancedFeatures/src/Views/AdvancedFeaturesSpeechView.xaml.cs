using System.Windows.Controls;
using CyveZo.Fuse2.AdvancedFeatures.ViewModels;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    /// <summary>
    /// The advanced features' speech page (the "Speech" navigation item), on the view model that
    /// filters the features by the page selected.
    /// </summary>
    public partial class AdvancedFeaturesSpeechView : ContentPresenter
    {
        public AdvancedFeaturesSpeechView(AdvancedFeaturesViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
