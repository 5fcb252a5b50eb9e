using Prism.Regions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Connection.Views
{
    public partial class InitialFitView : IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public InitialFitView(IInitialFitViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
