using CyveZo.Fuse2.AdvancedFeatures.ViewModels;
using CyveZo.Fuse3.Dialogs.WPF;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
    /// <summary>
    /// The noise tracker dialog the advanced features open by name: both ears' noise reductions,
    /// on the view model that saves or reverts them on close.
    /// </summary>
    public partial class AdvancedFeaturesNoiseTrackerView : DialogContentControl
    {
        public AdvancedFeaturesNoiseTrackerView(NoiseTrackerViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
