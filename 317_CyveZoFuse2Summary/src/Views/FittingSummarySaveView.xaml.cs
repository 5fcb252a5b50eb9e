/*
 * Binds the save view model as DataContext, and KeepAlive true asks Prism to keep the view in its
 * region after deactivation.
 */
using Prism.Regions;
using CyveZo.Fuse2.Summary.ViewModels;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class FittingSummarySaveView : IRegionMemberLifetime
    {
        public FittingSummarySaveView() 
            : this(viewModel:null)
        {
        }

        public FittingSummarySaveView(
            SummarySaveViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public bool KeepAlive => true;
    }
}
