using System.Windows.Controls;
using CyveZo.Fuse2.Satisfy.ViewModels;

namespace CyveZo.Fuse2.Satisfy.Views
{
    /// <summary>
    /// The Satisfy progress slider the module puts in the fitting page's top grid region.
    /// </summary>
    public partial class SatisfyFittingSlider : ContentPresenter
    {
        public SatisfyFittingSlider(SatisfyFittingSliderViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
