using Prism.Regions;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;

namespace CyveZo.Fuse2.Connection.Views
{
    public partial class ConnectHearingInstrumentsView : IRegionMemberLifetime
    {
        public bool KeepAlive => false;

        public ConnectHearingInstrumentsView(IConnectHearingInstrumentsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
